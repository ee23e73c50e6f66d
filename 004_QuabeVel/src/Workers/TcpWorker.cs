/*
 * Runs a background TCP server that takes one JSON SocketCommand per connection and acts on its
 * MessageType. Listen accepts clients in a loop and hands each to HandleConnectedClient on the
 * thread pool. That method reads until the peer stops sending, then calls HandleMessage with a
 * callback that replies on the same stream. Some commands answer through that callback, while
 * others open a new connection through Send. A service without ContactAdmin pushes its own emitted
 * errors and resolutions to the primary service, and a ContactAdmin service takes those reports in
 * and re-emits them locally.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using PmsAdapters.SystmOne;
using QuabeVel.Contracts;
using QuabeVel.Errors;
using QuabeVel.Models;
using Shared.Core.Contracts;
using Shared.Core.Models;

namespace QuabeVel.Workers;

public class TcpWorker : BackgroundService
{
    private readonly ILogger<TcpWorker> _log;
    private readonly IErrorEmitter _errorEmitter;
    private readonly LanvaRia _serviceManager;
    private readonly Utils _utils;
    private readonly ConnectRequestRouter _requestRouter;
    private readonly IRequestManagerBase<ConnectRequestOffspringIndulgence> _connectRequestManager;
    private readonly QuabeVelSettings _settings;
    private readonly AppController _appController;
    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// Size in bytes of each chunk read from a client stream.
    /// </summary>
    private readonly int _receivingBufferSize = 1024;
    /// <summary>
    /// Receive timeout in milliseconds, so a sender that keeps its connection open but goes quiet
    /// for half a second ends its message.
    /// </summary>
    private readonly int _receivingTimoutInterval = 500;
    /// <summary>
    /// Shared by the accept loop and every handler task, so each add and remove takes a lock on the
    /// list itself.
    /// </summary>
    List<TcpClient> _connectedClients = [];


    public TcpWorker(ILogger<TcpWorker> log, LanvaRia serviceManager, IErrorEmitter errorEmitter,
        Utils utils, ConnectRequestRouter requestRouter, IRequestManagerBase<ConnectRequestOffspringIndulgence> connectRequestManager,
        AppController appController, ISessionManager sessionManager)
    {
        _log = log;
        _errorEmitter = errorEmitter;
        _serviceManager = serviceManager;
        _utils = utils;
        _requestRouter = requestRouter;
        _connectRequestManager = connectRequestManager;
        // Taken once from the service manager, and every later check in this class reads this
        // reference.
        _settings = serviceManager.CurrentServiceSettings;
        _appController = appController;
        _sessionManager = sessionManager;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Keeps the whole body on the thread pool, so the listener setup and event wiring do not
        // run on the host's startup call.
        await Task.Run(async () =>
        {
            string logMessage = string.Empty;

            if (_settings.ContactAdmin)
            {
                logMessage = $"Initiating continuous task: Listening for TCP requests from connected applications...";
            }
            else
            {
                logMessage = $"Initiating continuous task: Listening for TCP requests from the main service...";
            }

            _log.LogInformation(logMessage);
            // Listen is started but not yet awaited, so the server is already accepting while the
            // error handlers below are attached. Awaiting it at the end keeps ExecuteAsync alive
            // until listening stops.
            var listening = Listen(stoppingToken);

            // Only a service without ContactAdmin forwards its errors. Because a ContactAdmin
            // service never subscribes here, its re-emission of received reports in HandleMessage
            // cannot be sent on again.
            if (!_settings.ContactAdmin)
            {
                _errorEmitter.ErrorEmitted += async (sender, e) =>
                {
                    await NotifyErrorEvent(JsonSerializer.Serialize(new SocketCommand<MivabexServicesError>
                    {
                        MessageType = "ReportError",
                        Data = e,
                        Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                    }), stoppingToken);
                };

                _errorEmitter.Resolved += async (sender, resolve) =>
                {
                    await NotifyErrorEvent(JsonSerializer.Serialize(new SocketCommand<ResolvedError>
                    {
                        MessageType = "ReportErrorResolved",
                        Data = resolve,
                        Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                    }), stoppingToken);
                };
            }

            await listening;
        }, stoppingToken);
    }

    private async Task NotifyErrorEvent(string message, CancellationToken stoppingToken)
    {
        // With no known primary service, the report is dropped without logging.
        var primaryService = _serviceManager.PrimaryService;

        if (primaryService == null)
        {
            return;
        }

        try
        {
            // Each report uses a fresh connection, which is disposed right after the write, and no
            // reply is read.
            using var client = new TcpClient();

            // IPAddress.Parse needs a literal address, and a FormatException here lands in the
            // catch below like any connection failure.
            await client.ConnectAsync(new IPEndPoint(IPAddress.Parse(primaryService.IP), primaryService.Port), stoppingToken);

            WriteToStream(client.GetStream(), message);
        }
        catch (Exception e)
        {
            // Raised from an event handler: an error here is logged, not emitted, so it cannot
            // start another report to the unreachable primary.
            _log.LogError($"Exception thrown whilst reporting to the primary service. Exception: {e}");
        }
    }

    private async Task Listen(CancellationToken stoppingToken)
    {
        try
        {
            // Binds every local IPv4 interface on the configured port.
            var endpoint = new IPEndPoint(IPAddress.Any, _settings.Port);
            _log.LogDebug($"Starting TCP listening server on {endpoint}");

            using var server = new TcpListener(endpoint);
            server.Start();

            TcpClient? client = null;

            while (!stoppingToken.IsCancellationRequested)
            {
                // When stoppingToken is cancelled, this throws OperationCanceledException, which
                // ends the loop through the first catch.
                client = await server.AcceptTcpClientAsync(stoppingToken);
                lock (_connectedClients) _connectedClients.Add(client);

                // The local copy is what the lambda captures, so the next accept, which reassigns
                // client, cannot change which connection this task handles.
                var connected = client;
                // Not awaited, so many clients can be served at once. Failures inside are handled
                // in HandleConnectedClient itself.
                _ = Task.Run(() => HandleConnectedClient(connected, stoppingToken), stoppingToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Do nothing, cancellation was requested.
        }
        catch (Exception e)
        {
            // Any other failure, whether at start or in a later accept, ends the loop and the
            // service stops listening.
            _log.LogError($"Exception thrown attempting to start TCP listener. Exception: {e}");
            _errorEmitter.Emit(e, Enums.EErrorCodes.TcpServerInitialisationFailed);
        }
    }

    /// <summary>
    /// Serves exactly one request per connection. Replies must go through respond before
    /// HandleMessage returns, because the stream is disposed on the way out.
    /// </summary>
    void HandleConnectedClient(TcpClient client, CancellationToken stoppingtoken)
    {
        try
        {
            using var stream = client.GetStream();

            Action<string> respond = (response) =>
            {
                WriteToStream(stream, response);
            };

            var request = ReadFromStream(stream);

            // The remote address is passed on so HandleMessage can check who sent an
            // UpdateApplications command.
            HandleMessage(request, respond, ((IPEndPoint)client.Client.RemoteEndPoint!).Address, stoppingtoken);
        }
        catch (Exception e)
        {
            _log.LogError($"Exception thrown whilst handling TCP client connection. Exception: {e}");
            _errorEmitter.Emit(e, Enums.EErrorCodes.TcpServerUnknownException);
        }
        finally
        {
            // Runs whether handling succeeded or not, so the client always leaves the shared list
            // and its socket is released.
            lock (_connectedClients) _connectedClients.Remove(client);
            client.Dispose();
        }
    }

    /// <summary>
    /// The message is parsed twice. With System.Text.Json, the dynamic Data arrives as a
    /// JsonElement, and each case deserialises it again into its own type. A MessageType that
    /// matches no case is ignored.
    /// </summary>
    void HandleMessage(string message, Action<string> respond, IPAddress senderAddress, CancellationToken stoppingToken)
    {
        // Empty text, as from a client that sent nothing before the timeout, is ignored.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        try
        {
            var genericSocketCommand = JsonSerializer.Deserialize<SocketCommand<dynamic>>(message);

            switch (genericSocketCommand?.MessageType)
            {
                case "PmsRequest":
                {
                    // Proceeds only when IntegrationSettings.Active is false. The result is sent
                    // over a new connection to the sender's declared IP and port, not on the
                    // incoming stream.
                    if (_settings.IntegrationSettings.Active) // Only handle PMS messages if we're interactive.
                    {
                        break;
                    }

                    _log.LogDebug("Received request for PMS interaction.");

                    ConnectRequestParentalNagging parentalNagging = JsonSerializer.Deserialize<ConnectRequestParentalNagging>(genericSocketCommand.Data);
                    var socketResponse = new SocketCommand<ConnectRequestOffspringIndulgence[]>
                    {
                        MessageType = "PmsResponse",
                        Data = _requestRouter.ProcessRequest(parentalNagging!.Request.Requests),
                        Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo,
                    };

                    Send(genericSocketCommand.Sender.IP, genericSocketCommand.Sender.Port, JsonSerializer.Serialize(socketResponse));

                    break;
                }
                case "PmsResponse":
                    {
                        // The counterpart of PmsRequest: only a service with Active set queues the
                        // returned items, one AddRequest per array element.
                        if (!_settings.IntegrationSettings.Active) // Only add queued request wrappers if we're hosting from a remote location 
                        {
                            break;
                        }

                        _log.LogInformation("Received PMS response data from secondary service.");

                        var deserialisableData = JsonSerializer.Deserialize<ConnectRequestOffspringIndulgence[]>(genericSocketCommand.Data);

                        foreach (var request in deserialisableData!) 
                        {
                            _connectRequestManager.AddRequest(request);
                        }
                        
                        break;
                    }
                case "ReportError":
                    {
                        // Only the ContactAdmin service accepts reports from other services.
                        // Others drop them silently.
                        if (!_settings.ContactAdmin)
                        {
                            break;
                        }

                        _log.LogDebug("Received request with error information from secondary service.");

                        var deserializableData = JsonSerializer.Deserialize<MivabexServicesError>(genericSocketCommand.Data);

                        _errorEmitter.Emit(deserializableData);

                        break;
                    }
                case "ReportErrorResolved":
                    {
                        if (!_settings.ContactAdmin)
                        {
                            break;
                        }

                        _log.LogDebug("Received request to resolve error from secondary service.");

                        var deserializableData = JsonSerializer.Deserialize<ResolvedError>(genericSocketCommand.Data);

                        _errorEmitter.Resolve(deserializableData);

                        break;
                    }
                // A settings message for this service's ID is applied here. On the ContactAdmin
                // service, a message for another ID is forwarded unchanged, as the original text,
                // to the service with that ID. On any other service, it is dropped.
                case "SetQuabeVelSettings":
                    {
                        _log.LogDebug($"Received request to set settings.");

                        var settings = JsonSerializer.Deserialize<QuabeVelSettings>(genericSocketCommand.Data);


                        if (_serviceManager.CurrentServiceID == settings.ServiceID)
                        {
                            _appController.UpdateClientServicesSettings(settings);
                        }
                        else if (_settings.ContactAdmin)
                        {
                            var forDistribution = _serviceManager.GetServiceByID(settings!.ServiceID);

                            Send(forDistribution!.IP, forDistribution.Port, message);
                        }

                        break;
                    }
                case "GetQuabeVelSettings":
                    {
                        _log.LogDebug($"Received request to get settings.");

                        var jsonSettings = new SocketCommand<QuabeVelSettings>
                            {
                                MessageType = "GetQuabeVelSettings",
                                Data = _settings!,
                                Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                            };

                        // Answers on the incoming stream with this service's own settings, under
                        // the same MessageType as the request.
                        respond(JsonSerializer.Serialize(jsonSettings));

                        break;
                    }
                case "GetServicesStatuses":
                    {
                        _log.LogDebug($"Received request to get service statuses.");

                        var statuses = _appController.ServiceStatuses();

                        // Unlike the other replies, the statuses are serialised bare and not
                        // wrapped in a SocketCommand.
                        respond(JsonSerializer.Serialize(statuses));
                        break;
                    }
                case "GetConnectedServices":
                    {
                        respond(JsonSerializer.Serialize(new SocketCommand<MivabexService[]>{
                            MessageType = "GetConnectedServices",
                            Data = _serviceManager.Services,
                            Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                        }));

                        break;
                    }
                case "PingRequest":
                {
                    _log.LogInformation($"Received ping request, sending reply...");

                    var senderInfo = _serviceManager.CurrentServiceSocketCommandSenderInfo;

                    // The reply reads "Response from", then the machine name, or "_" when it is
                    // null, then "::" and the IP.
                    respond(JsonSerializer.Serialize(new SocketCommand<string>
                    {
                        MessageType = "PingResponse",
                        Data = $"Response from {senderInfo.MachineName ?? "_"}::{senderInfo.IP}",
                        Sender = senderInfo
                    }));

                    break;
                }
                case "RestartService":
                    // The whole message is parsed again with Data typed as string, so a non-string
                    // Data throws JsonException and is reported as a parse failure.
                    var serviceName = JsonSerializer.Deserialize<SocketCommand<string>>(message)!.Data;

                    if(string.IsNullOrEmpty(serviceName))
                    {
                        break;
                    }

                    _log.LogDebug($"Received request to restart service: {serviceName}.");

                    // The name "QuabeVel" means this process restarts itself. Any other name is
                    // passed to the controller to restart that service.
                    if (serviceName == "QuabeVel")
                    {
                        _appController.RestartSelf();
                        break;
                    }

                    _appController.RestartService(serviceName);

                    break;
                case "RestartComputer":
                    {
                        _log.LogDebug($"Received request to restart computer.");

                        _appController.ShutDownComputer();

                        break;
                    }
                case "UpdateApplications":
                    {
                        _log.LogDebug($"Received request to update Mivabex applications.");

                        // Applications are downloaded only at the word of this machine or of the
                        // primary service, which forwards the admin's update actions.
                        if (!IPAddress.IsLoopback(senderAddress) && !_utils.HostIPAddresses.Contains(senderAddress.ToString())
                            && _serviceManager.PrimaryService?.IP != senderAddress.ToString())
                        {
                            // Allowed senders are the loopback address, any of this host's own
                            // addresses, and the primary service's address. The last two are
                            // matched by comparing IP text as strings.
                            _log.LogError($"Refused request to update Mivabex applications from {senderAddress}.");
                            break;
                        }

                        var updateApplicationRequest = JsonSerializer.Deserialize<UpdateServiceTcpRequestBody>(genericSocketCommand.Data);

                        // The stopping token is passed on, so host shutdown can cancel an update
                        // in progress.
                        _appController.UpdateSelf(updateApplicationRequest.UpdateUrl, updateApplicationRequest.Apps, stoppingToken);

                        break;
                    }
                case "RollbackApplications":
                    {
                        _log.LogDebug($"Received request to roll back Mivabex applications.");

                        _appController.RollbackSelf();

                        break;
                    }
                case "GetSystmOneSettings":
                {
                    var settings = new SocketCommand<SystmOneSettings>
                    {
                        MessageType = "GetSystmOneSettings",
                        Data = (SystmOneSettings)_sessionManager.PmsSettings,
                        Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                    };

                    respond(JsonSerializer.Serialize(settings));
                    break;
                }
                case null:
                {
                    break;
                }
            }
        }
        catch (JsonException json)
        {
            // Neither catch writes a reply, so the client only sees the connection close. On a
            // service without ContactAdmin, the emitted error is also forwarded to the primary.
            _log.LogError($"Exception thrown whilst attempting to parse JSON data. Exception: {json}.");
            _errorEmitter.Emit(json, Enums.EErrorCodes.JsonParseFailed);
        }
        catch (Exception e)
        {
            _log.LogError($"Unknown exception thrown whilst attempting to handle socket communication. Exception: {e}.");
            _errorEmitter.Emit(e, Enums.EErrorCodes.Unknown);
        }
    }

    void Send(string ip, int port, string message)
    {
        // Connects synchronously, so an unreachable target throws straight into HandleMessage's
        // catch and is emitted as Unknown.
        using var client = new TcpClient(ip, port);
        using var network = client.GetStream();

        WriteToStream(network, message);
    }

    /// <summary>
    /// Gathers text in 1 KB reads until a read decodes to nothing, which happens when the peer
    /// closes and Read returns 0, or until any exception, including the receive timeout. For
    /// example, 2,500 bytes sent on a connection kept open arrive as reads of 1,024, 1,024 and 452
    /// bytes, then the fourth read times out after 500 ms and all the text is returned.
    /// </summary>
    string ReadFromStream(NetworkStream stream)
    {
        var endOfTransmission = false;
        var data = string.Empty;
        // Keeps the bytes of a character split between two reads until the rest arrives.
        var decoder = System.Text.Encoding.UTF8.GetDecoder();

        // Socket.ReceiveTimeout is in milliseconds. When it expires, Read throws an IOException,
        // which the catch below turns into end of transmission.
        stream.Socket.ReceiveTimeout = _receivingTimoutInterval; // If we don't receive a response within this period, just complete

        do
        {
            var buffer = new byte[_receivingBufferSize];

            try
            {
                var read = stream.Read(buffer, 0, _receivingBufferSize);
                // Sized for a full buffer of decoded characters, including any bytes the decoder
                // carried over from the previous read.
                var chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(_receivingBufferSize)];

                // Any NUL characters received are removed.
                var strRep = new string(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0)).Replace("\0", "");

                // A chunk made only of NUL characters becomes empty after the replace and also
                // ends the read.
                if (string.IsNullOrEmpty(strRep))
                {
                    endOfTransmission = true;
                }

                data += strRep;
            }
            catch(Exception)
            {
                endOfTransmission = true;
            }

        } while (!endOfTransmission);

        return data;
    }

    void WriteToStream(NetworkStream stream, string data)
    {
        // Every message carries a trailing newline. ReadFromStream does not split on it, so it
        // stays in the received text, and the JSON parser accepts it as trailing whitespace.
        byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(data + Environment.NewLine);
        stream.Write(messageBytes, 0, messageBytes.Length);
    }
}
