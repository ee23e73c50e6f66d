/*
 * Dispatches an incoming ConnectRequestParentalNagging by integration site. For each site other
 * than this service's own PMS site, the whole request is serialized and sent over TCP to the
 * service that LanvaRia holds for that site. For the local site, the inner requests are run
 * against the practice system and the responses are queued in the request manager. Local handling
 * picks a worker by the configured provider and then either blocks or handles each request.
 * Failures are logged and emitted with an error code per site or per request, so one bad entry
 * does not stop the rest.
 */
using Shared.Core.Contracts;
using Shared.Core.Models;
using QuabeVel.Contracts;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Models;
using Microsoft.Extensions.Logging;
using PmsAdapters;
using PmsAdapters.EmisWeb;
using PmsAdapters.SystmOne;
using Request = QuabeVel.Models.Request;
using System.Net.Sockets;
using System.Text.Json;
using TcpClient = Shared.Core.TcpClient;

namespace QuabeVel
{
    public class ConnectRequestRouter
    {
        private readonly ILogger _logger;
        private readonly IRequestManagerBase<ConnectRequestOffspringIndulgence> _dataRequestManager;
        private readonly ISessionManager _sessionManager;
        private readonly IErrorEmitter _errorEmitter;
        private readonly LanvaRia _serviceManager;
        private readonly QuabeVelSettings _settings;

        public ConnectRequestRouter(ILogger<ConnectRequestRouter> logger, IRequestManagerBase<ConnectRequestOffspringIndulgence> dataRequestManager, ISessionManager sessionManager, IErrorEmitter errorEmitter, LanvaRia serviceManager)
        {
            _logger = logger;
            _dataRequestManager = dataRequestManager;
            _sessionManager = sessionManager;
            _errorEmitter = errorEmitter;
            _serviceManager = serviceManager;
            // Settings are read once here, so if LanvaRia later replaces the current service
            // entry, this router does not see the new settings object.
            _settings = serviceManager.CurrentServiceSettings;
        }

        public void RouteRequest(ConnectRequestParentalNagging request, CancellationToken cancellationToken)
        {
            var currentService = _serviceManager.CurrentService;

            // Built once per call and attached to every message forwarded from this call.
            var senderInfo = new SocketCommandSender
            {
                IP = currentService.IP,
                Port = currentService.Port,
                MachineName = currentService.MachineName
            };

            // Each integration is handled on its own; if two entries name the local site, the
            // local requests are processed and queued twice.
            foreach (var site in request.Request.Integrations)
            {
                //if a request needs to go to a different service locate the socketCommandSendInfo
                if (site.Name != _settings.PmsSettings?.Site)
                {
                    var service = _serviceManager.GetServiceBySiteName(site.Name);
                    // An unknown site is logged, emitted and skipped, and the remaining sites
                    // still run.
                    if (service == null)
                    {
                        var message = "Secondary service missing in action. Check service with name " + site.Name + " is active";
                        _logger.LogError(message);
                        _errorEmitter.Emit(new Exception(message), EErrorCodes.MivabexServiceSelectionFailed);
                        continue;
                    }
                    // The full request, with all its integrations, is wrapped under message type
                    // PmsRequest; nothing is trimmed to the target site.
                    var socketTransmission = new SocketCommand<ConnectRequestParentalNagging>
                    {
                        MessageType = "PmsRequest",
                        Data = request,
                        Sender = senderInfo
                    };
                    try
                    {
                        // A new client is created for each send. Socket errors and other
                        // exceptions get different error codes, but both only skip this site.
                        var tcpClient = new TcpClient();
                        tcpClient.Send(service.IP, service.Port, JsonSerializer.Serialize(socketTransmission));
                    }
                    catch (SocketException ex)
                    {
                        _logger.LogError($"Socket exception thrown attempting to contact site: {site.Name}. Exception: {ex}");
                        _errorEmitter.Emit(ex, EErrorCodes.TcpServerUnknownException);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"Unknown exception thrown attempting to contact site: {site.Name}. Exception: {ex}");
                        _errorEmitter.Emit(ex, EErrorCodes.Unknown);
                    }
                }
                //otherwise process the request
                else
                {
                    // ProcessRequest has already dropped null responses, so only real ones reach
                    // the request manager.
                    var responses = ProcessRequest(request.Request.Requests);
                    foreach (var response in responses)
                    {
                        _dataRequestManager.AddRequest(response);
                    }
                }
            }
        }

        public ConnectRequestOffspringIndulgence[] ProcessRequest(Request[] requests)
        {
            // Checked once before the loop: with no connection or no PMS settings, every request
            // is dropped and nothing is logged.
            var responses = new List<ConnectRequestOffspringIndulgence>();
            //if connection or settings are unavailable return empty list
            if (_sessionManager.Connection == null || _sessionManager.PmsSettings == null)
                return Array.Empty<ConnectRequestOffspringIndulgence>();

            foreach (var request in requests)
            {
                PmsWorker? worker = null;
                // The provider comes from this service's settings, while the settings object cast
                // for the worker comes from the session manager, so the two must describe the same
                // provider.
                switch (_settings.PmsSettings.Provider)
                {
                    case "EmisWeb":
                        worker = new EmisWebWorker((EmisWebSettings)_sessionManager.PmsSettings, _sessionManager.SessionId, request.RequestID, _sessionManager.Connection);
                        break;
                    case "SystmOne":
                        worker = new SystmOneWorker((SystmOneSettings)_sessionManager.PmsSettings, request.RequestID, _sessionManager.Connection);
                        break;
                    // An unknown provider fails the same way for every request, so each request
                    // logs and emits an error and is skipped.
                    default:
                        string msg = "Could not locate worker.";
                        _logger.LogError(msg);
                        _errorEmitter.Emit(new Exception(msg), EErrorCodes.PmsWorkerSelectionFailed);
                        continue;
                }

                try
                {
                    var handler = new PmsRequestHandler(_logger, _errorEmitter);
                    ConnectRequestOffspringIndulgence? response;
                    // With BlockRequests set, every request goes to BlockRequest instead of
                    // HandleRequest; either one may return null, which adds nothing.
                    if (_settings.PmsSettings.BlockRequests)
                    {
                        response = handler.BlockRequest(request, worker);
                    }
                    else
                    {
                        response = handler.HandleRequest(request, worker);
                    }
                    if (response != null)
                        responses.Add(response);
                }
                catch (Exception ex)
                {
                    // The failing request is serialized into the log and the loop carries on, so
                    // the result holds the responses for the other requests in input order.
                    _logger.LogError($"Exception was thrown attempting to handle PMS request. \nRequest: {JsonSerializer.Serialize(request)} \nException: {ex}");
                    _errorEmitter.Emit(ex, EErrorCodes.Unknown);
                }
            }
            return responses.ToArray();
        }
    }
}
