/*
 * Background worker that discovers other services on the local network over UDP. On start it binds
 * a broadcast-enabled socket on the configured port, keeps receiving datagrams, and broadcasts
 * this service's details as RequestRegistration or ServiceRegistration. Incoming JSON messages
 * pair primary with secondary services: each side adds the other to LanvaRia, and replies go to
 * the sender's address on the port it advertised. The one UdpClient made in Listen is shared by
 * both send paths, whose failures go to IErrorEmitter.
 */
using QuabeVel.Enums;
using System.Text.Json;
using QuabeVel.Errors;
using Shared.Core.Models;
using System.Net;
using System.Net.Sockets;

namespace QuabeVel.Workers;

public class UdpWorker(
    ILogger<UdpWorker> log,
    SettingsManager settingsManager, IErrorEmitter errorEmitter,
    Utils utils,
    LanvaRia serviceManager) : BackgroundService
{
    private readonly ILogger<UdpWorker> _log = log;
    private readonly SettingsManager _settingsManager = settingsManager;
    private readonly IErrorEmitter _errorEmitter = errorEmitter;
    private readonly Utils _utils = utils;
    private readonly LanvaRia _lanvaRia = serviceManager;
    /// <summary>
    /// Copied once at construction from LanvaRia.CurrentService and reused as the sender in every
    /// outgoing message.
    /// </summary>
    private readonly SocketCommandSender _socketCommandSender = new()
    {
        IP = serviceManager.CurrentService.IP,
        Port = serviceManager.CurrentService.Port,
        MachineName = serviceManager.CurrentService.MachineName,
    };
    /// <summary>
    /// Its Port is both the listening port and the broadcast target port.
    /// </summary>
    private readonly QuabeVelSettings _settings = serviceManager.CurrentServiceSettings;

    /// <summary>
    /// Created and bound in Listen and closed in its finally block; the send methods reuse this
    /// socket, so their errors after closing land in their catch blocks.
    /// </summary>
    private UdpClient? _udpClient;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.Run(() => {
            string logMessage = string.Empty;
            string messageType = string.Empty;
            // ContactAdmin true announces with RequestRegistration, which only secondaries answer;
            // false announces with ServiceRegistration, which only a primary answers.
            if (_settings.ContactAdmin)
            {
                logMessage = "Initiating continuous task: Listening for UDP requests from connected services...";
                messageType = "RequestRegistration";
            } else
            {
                logMessage = "Initiating continuous task: Listening for UDP requests from the primary service...";
                messageType = "ServiceRegistration";
            }
            _log.LogInformation(logMessage);

            // Continuously listen for UDP broadcasts from other devices/services for communication
            Listen(stoppingToken);

            _log.LogInformation("Broadcasting request for registration to additional services on network.");

            // Broadcast this service's information to other services on the network
            SendBroadcast<SocketCommand<MivabexService>>(new()
            {
                MessageType = messageType,
                Data = _lanvaRia.CurrentService,
                Sender = _socketCommandSender,
                ResponseRequired = true
            });
        }, stoppingToken);
    }

    private async Task Listen(CancellationToken stoppingToken)
    {
        try
        {
            _udpClient = new UdpClient { EnableBroadcast = true };
            IPEndPoint ep = new(IPAddress.Any, _settings.Port);
            _log.LogDebug($"Listening for UDP broadcast on {ep}");
            _udpClient.Client.Bind(ep);

            while (stoppingToken.IsCancellationRequested == false)
            {
                // Wait for broadcast
                var result = await _udpClient.ReceiveAsync(stoppingToken);
                if (stoppingToken.IsCancellationRequested == false)
                {
                    HandleUdpResult(result);
                }
            }
        } catch (TaskCanceledException) { }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            _log.LogError($"Exception: {e}");
        }
        finally
        {
            _udpClient?.Close();
            _udpClient?.Dispose();
        }
    }

    private void HandleUdpResult(UdpReceiveResult result)
    {
        try
        {
            // Decoded as ASCII, so bytes above 127 become '?'; malformed JSON throws into the
            // catch below, and a message type matching neither case is ignored.
            string incomingMessage = System.Text.Encoding.ASCII.GetString(result.Buffer);
            SocketCommand<MivabexService>? socketCommand = JsonSerializer.Deserialize<SocketCommand<MivabexService>>(incomingMessage);
            switch (socketCommand?.MessageType)
            {
                // Only a secondary answers: it replies to the sender's IP on the port given in the
                // payload, not the datagram's source port, then records the requester.
                case "RequestRegistration":
                    // Primary services do not reply to a request for registration
                    if (_lanvaRia.CurrentService.PrimaryService) break;

                    if (socketCommand.Data == null)
                    {
                        _log.LogInformation("Service registration requested, but data was null. Please contact developers.");
                        break;
                    }

                    // This service's configuration information is sent back to the requesting service
                    _log.LogInformation("Sending service registration request to primary service...");
                    SendMessage(new SocketCommand<MivabexService>
                    {
                        MessageType = "ServiceRegistration",
                        Data = _lanvaRia.CurrentService,
                        Sender = _socketCommandSender
                    }, new IPEndPoint(result.RemoteEndPoint.Address, socketCommand.Data.Port));

                    // Add primary service to service manager list
                    _log.LogDebug("Adding primary service to secondary (this) service manager.");
                    _lanvaRia.Add(socketCommand.Data);
                    break;
                case "ServiceRegistration":
                    // Only a primary-secondary pair passes. With null Data each comparison is null
                    // against a bool, hence false, so null Data reaches the null check below
                    // instead of being ignored here.
                    if ((_lanvaRia.CurrentService.PrimaryService == false && socketCommand.Data?.PrimaryService == false) ||
                        (_lanvaRia.CurrentService.PrimaryService == true && socketCommand.Data?.PrimaryService == true))
                    {
                        // Ignore registrations from services of the same kind as this one
                        break;
                    }
                    // Equal IDs are emitted with InvalidSettingsFile, a code the error model ranks
                    // high severity, and the peer is not added.
                    if (_lanvaRia.CurrentServiceID == socketCommand.Data?.ID)
                    {
                        var errorMessage = "All services MUST have a unique ID. Please reconfigure all deployed services to ensure unique identifiers.";
                        _log.LogError(errorMessage);
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.InvalidSettingsFile);
                        break;
                    }
                    if (socketCommand.Data == null)
                    {
                        _log.LogInformation("Service registration received, but data was null. Please contact developers.");
                        break;
                    }
                    // A secondary never replies to ServiceRegistration and a primary replies only
                    // when ResponseRequired is set, so an exchange ends after at most one reply.
                    if (_lanvaRia.CurrentService.PrimaryService)
                    {
                        _log.LogInformation("Received registration request from secondary service.");
                        _log.LogDebug("Adding secondary service to service manager.");
                        // Send the primary service's information back
                        if (socketCommand.ResponseRequired)
                        {
                            _log.LogInformation("Sending primary service information to secondary service...");
                            SendMessage(new SocketCommand<MivabexService>
                            {
                                MessageType = "ServiceRegistration",
                                Data = _lanvaRia.CurrentService,
                                Sender = _socketCommandSender
                            }, new IPEndPoint(result.RemoteEndPoint.Address, socketCommand.Data.Port));
                        }
                    }
                    else
                    {
                        _log.LogInformation("Received registration request from primary service.");
                        _log.LogDebug("Adding primary service to service manager.");
                    }
                    _lanvaRia.Add(socketCommand.Data);
                    break;
            }
        }
        catch (Exception e)
        {
            _log.LogError($"Exception: {e}");
        }
    }

    private void SendMessage<T>(T messageObject, IPEndPoint endPoint)
    {
        SendMessage(JsonSerializer.Serialize(messageObject), endPoint);
    }

    private void SendMessage(string message, IPEndPoint endPoint)
    {
        try
        {
            byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(message);
            _udpClient!.Send(sendBytes, sendBytes.Length, endPoint);
        } catch (Exception e)
        {
            _log.LogError($"Exception: {e}");
            // Emitted as UdpServerUnknownException, which the error model ranks medium severity.
            _errorEmitter.Emit(e, EErrorCodes.UdpServerUnknownException);
        }
    }

    private void SendBroadcast<T>(T messageObject)
    {
        SendBroadcast(JsonSerializer.Serialize(messageObject));
    }

    private void SendBroadcast(string message)
    {
        try
        {
            // The port is this service's own listening port, so only peers configured with the
            // same port receive the broadcast.
            IPAddress broadcastAddress = _utils.GetBroadcastAddress();
            _log.LogInformation($"Broadcasting on {broadcastAddress} to port {_settings.Port}.");
            IPEndPoint broadcastEndpoint = new(broadcastAddress, _settings.Port);
            
            byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(message);
            _udpClient!.Send(sendBytes, sendBytes.Length, broadcastEndpoint);
        } catch (Exception e)
        {
            _log.LogError($"Exception: {e}");
            _errorEmitter.Emit(e, EErrorCodes.UdpServerUnknownException);
        }
    }
}
