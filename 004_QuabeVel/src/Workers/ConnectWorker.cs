/*
 * Runs as a hosted background service that keeps polling Connect while the integration settings
 * are active. Each pass posts either the next queued outbound request or an "alive" call-home
 * message, then reads the reply as a ConnectRequestParentalNagging. Some request types are handled
 * inline, and their acknowledgements are put on the request manager's queue so a later pass sends
 * them. All other replies are classified by the response interpreter and then routed or answered.
 * Error state is shared through the error emitter, which emits codes on failure and resolves them
 * on success, and passes are spaced three seconds apart.
 */
using System.Text.Json;
using HttpClient;
using QuabeVel.Calling;
using QuabeVel.Contracts;
using Microsoft.Extensions.Hosting;
using QuabeVel;
using QuabeVel.Enums;
using QuabeVel.Http;
using QuabeVel.Models;
using QuabeVel.Errors;
using Microsoft.Extensions.Logging;
using PmsAdapters.Models;
using Shared.Core;
using Shared.Core.Contracts;
using Shared.Core.Extensions;
using Shared.Core.Models;

namespace QuabeVel.Workers
{
    public class ConnectWorker : BackgroundService
    {
        private readonly ILogger<ConnectWorker> _log;
        /// <summary>
        /// The outbound queue is drained one item per pass by ExecuteAsync and refilled by
        /// HandleResponse with acknowledgements for calls and replacement updates.
        /// </summary>
        private readonly IRequestManagerBase<ConnectRequestOffspringIndulgence> _requestManager;
        private readonly LanvaRia _serviceManager;
        private readonly IntegrationPollingHttpClient _httpClient;
        private readonly ConnectResponseInterpreter _responseInterpreter;
        private readonly ConnectRequestRouter _requestRouter;
        private readonly Utils _utils;
        private readonly IErrorEmitter _errorEmitter;
        /// <summary>
        /// Its ErrorList is attached to every request the polling loop posts, so each poll carries
        /// the current error state.
        /// </summary>
        private readonly IErrorHandler _errorHandler;
        private readonly CallReplacementService _callReplacementService;

        public ConnectWorker(ILogger<ConnectWorker> log,
            IRequestManagerBase<ConnectRequestOffspringIndulgence> requestManager,
            LanvaRia serviceManager,
            ConnectResponseInterpreter responseInterpreter,
            ConnectRequestRouter requestRouter,
            IntegrationPollingHttpClient httpClient,
            Utils utils,
            IErrorEmitter errorEmitter,
            IErrorHandler errorHandler,
            CallReplacementService callReplacementService)
        {
            _log = log;
            _requestManager = requestManager;
            _responseInterpreter = responseInterpreter;
            _requestRouter = requestRouter;
            _httpClient = httpClient;
            _utils = utils;
            _errorEmitter = errorEmitter;
            _errorHandler = errorHandler;
            _serviceManager = serviceManager;
            _callReplacementService = callReplacementService;
        }

        /// <summary>
        /// The Active flag is read once at startup; if it is false the method returns and no
        /// polling happens for the life of the service, even if the setting changes later.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            if (!_serviceManager.CurrentServiceSettings.IntegrationSettings.Active)
                return;

            _log.LogInformation("Initiating continuous task: Polling Connect for pending requests in the integration queue...");
            await Task.Run(async () =>
            {
                // Cancellation is checked here and again after each post, so shutdown ends the
                // loop at the next check.
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        ClientResponse response;
                        // Queued requests take priority, and an alive message goes out only on a
                        // pass where the queue is empty.
                        if (_requestManager.HasRequestToProcess)
                        {
                            var request = _requestManager.GetNextRequest();
                            request.OffspringIndulgence.ErrorLog = _errorHandler.ErrorList;
                            response = await _httpClient.SendPostRequest(request);
                        }
                        else
                        {
                            //No outstanding request - send alive message...
                            var request = new ConnectRequestCallHome()
                            {
                                CallHome = new CallHome()
                                {
                                    RequestType = "alive",
                                    ClientInfo = _serviceManager.GetClientInfo("integration"),
                                    IntegrationInfo = new IntegrationInfo() { Services = [] },
                                    ErrorLog = _errorHandler.ErrorList
                                }
                            };
                            response = await _httpClient.SendPostRequest(request);
                        }

                        // A reply that arrives after shutdown was requested is dropped without
                        // being handled.
                        if (stoppingToken.IsCancellationRequested) break;
                        // The unavailable code is resolved only after HandleResponse returns; if
                        // it throws, the catch below emits the code instead.
                        if (response.Status)
                        {
                            await HandleResponse(response, stoppingToken);
                            _errorEmitter.Resolve(EErrorCodes.ConnectCloudUnavailable);
                        }
                        else
                        {
                            const string excText = "HttpPost request failed.";
                            _log.LogError(excText);
                            _errorEmitter.Emit(new Exception(excText), EErrorCodes.ConnectCloudUnavailable);
                        }
                        // The delay is not given stoppingToken, so shutdown can wait up to three
                        // seconds before the loop condition is checked again.
                        await Task.Delay(3000);
                    }
                    catch (Exception exc)
                    {
                        // Anything thrown during dequeueing, posting or HandleResponse lands here
                        // and is reported as ConnectCloudUnavailable; the loop carries on rather
                        // than ending the service.
                        _log.LogError($"Exception thrown: {exc}");
                        _errorEmitter.Emit(exc, EErrorCodes.ConnectCloudUnavailable);
                        // A failed pass waits like any other before the next poll.
                        await Task.Delay(3000);
                    }
                }
            }, stoppingToken);
        }

        /// <summary>
        /// The reply is parsed, dispatched by its request type, and any direct answer is posted at
        /// the end. The response to that answer is fed back into this method, so the recursion
        /// lasts as long as each reply produces another answer.
        /// </summary>
        private async Task HandleResponse(HttpClient.ClientResponse response, CancellationToken cancellationToken)
        {
            //The following is determined by request type...
            ConnectRequestOffspringIndulgence? connectResponse = null;
            ConnectRequestParentalNagging? connectRequest = null;
            // The custom converters apply only to this envelope parse; the clinician replacement
            // payload below is deserialised without them.
            JsonSerializerOptions options = new()
            {
                Converters =
                {
                    new JsonBooleanConverter(),
                    new JsonIntegerConverter()
                }
            };

            try
            {
                connectRequest = JsonSerializer.Deserialize<ConnectRequestParentalNagging>(response.Content, options);
            }
            catch (Exception exc)
            {
                // A reply that is not valid JSON is reported as JsonParseFailed and gets no
                // answer.
                _log.LogError(exc, "Failed to parse JSON");
                _errorEmitter.Emit(exc, EErrorCodes.JsonParseFailed);
                return;
            }

            // JSON that parses but has no ParentalNagging counts as an invalid response rather
            // than a parse failure.
            if (connectRequest?.ParentalNagging == null)
            {
                const string err = "Could not parse Invalid JSON.";
                _log.LogError(err);
                _errorEmitter.Emit(new Exception(err), EErrorCodes.ConnectCloudInvalidResponse);
                connectResponse = new ConnectRequestOffspringIndulgence()
                {
                    OffspringIndulgence = new OffspringIndulgence()
                    {
                        RequestType = "VCRisOnFire",
                        RequestId = "NONE",
                        Reason = "CouldNotParse"
                    }
                };
                // The failure reply is posted only when its Request is non-null and shutdown
                // hasn't been requested; either way the method returns here and skips the final
                // send.
                if (connectResponse.Request != null && !cancellationToken.IsCancellationRequested)
                {
                    var parseFailureResponse = await _httpClient.SendPostRequest(connectResponse);
                    await HandleResponse(parseFailureResponse, cancellationToken);
                }
                return;
            }
            else
            {
                // Any well-formed envelope clears the invalid-response state, even if the request
                // type turns out to be unknown.
                _errorEmitter.Resolve(EErrorCodes.ConnectCloudInvalidResponse);

                #region Handle special request types

                // This type is dropped without an acknowledgement and without going through the
                // response interpreter.
                if (connectRequest.ParentalNagging.RequestType == "yourMomWasWorried")
                {
                    //Discard
                    return;
                }

                if (connectRequest.ParentalNagging.RequestType == "patientCall")
                {
                    var systemDevices = _serviceManager.CurrentServiceSettings.CallingSettings?.Devices;
                    // Only the first entry of Requests is used for the call.
                    var requestData = connectRequest.Request.Requests[0];

                    // With no devices, empty or not set, the call stops here.
                    if (systemDevices is null or { Length: 0 })
                    {
                        return; //We can't send it anywhere.
                    }

                    CallingDevice[]? filteredDevices = null;
                    // With no DeviceNames, every configured device is used. Otherwise names match
                    // case-insensitively: for devices A, B and C and names ["b", "x"], only B is
                    // kept.
                    if (requestData.DeviceNames == null || requestData.DeviceNames.Length == 0)
                    {
                        //Whatever we have in system devices - use them.
                        filteredDevices = systemDevices?.ToArray();
                    }
                    else
                    {
                        filteredDevices = systemDevices.Where(device =>
                            requestData.DeviceNames.Contains(device.Name,
                                StringComparer.InvariantCultureIgnoreCase))?.ToArray();
                    }

                    // If none of the requested names match a configured device, the call is
                    // dropped and no acknowledgement is queued.
                    if (filteredDevices is { Length: 0 })
                    {
                        return;
                    }

                    var patientName = requestData.PatientName;
                    // For example, clinician "Clinician" with room "3" gives "Clinician - 3", and
                    // with an empty room it gives just "Clinician".
                    var text = string.IsNullOrEmpty(requestData.RoomName)
                        ? requestData.ClinicianName
                        : $"{requestData.ClinicianName} - {requestData.RoomName}";

                    _log.LogInformation("Received call direct from Connect Cloud.");
                    _log.LogDebug($"Caller: Connect Cloud :: Call lines: {patientName} :: {text}");
                    // A new notifier is built for each call and given the cancellation token, so a
                    // call in progress can stop at shutdown.
                    var notifier = new PlayerNotifier(_log, _errorEmitter, cancellationToken);
                    notifier.Start(patientName, text, false, filteredDevices, ECallSource.MivabexConnect);
                    // PlayerCallFailed is resolved as soon as Start returns, before the
                    // acknowledgement is queued.
                    _errorEmitter.Resolve(EErrorCodes.PlayerCallFailed);
                    // The acknowledgement is queued rather than posted, so it reaches Connect on a
                    // later polling pass. It reuses the incoming RequestId and takes its
                    // IntegrationId from the first Integrations entry.
                    _requestManager.AddRequest(new ConnectRequestOffspringIndulgence()
                    {
                        OffspringIndulgence = new OffspringIndulgence()
                        {
                            RequestId = connectRequest.ParentalNagging.RequestId,
                            RequestType = ERequestType.Data.GetDisplayValue()
                        },
                        Request = new IntegrationResponse[]
                        {
                            new()
                            {
                                Type = "patientCall",
                                IntegrationId = connectRequest.Request.Integrations[0].ID,
                                RequestId = connectRequest.ParentalNagging.RequestId,
                                Status = true,
                                Details = "Call Completed."
                            }
                        }
                    });
                    return;
                }

                if (connectRequest.ParentalNagging.RequestType == "clinicianCallReplacementUpdate")
                {
                    // The first request's Data is turned back into a JSON string and deserialised
                    // into the replacement item that is passed to the call replacement service.
                    var item = JsonSerializer.Deserialize<IClinicianReplacement>(connectRequest.Request.Requests[0].Data.ToString());
                    _log.LogDebug(
                        $"Updating clinician call replacement entry for {item.Reference}");
                    _callReplacementService.Update(item);
                    // As with patientCall, the confirmation is queued for a later pass instead of
                    // being sent at once.
                    _requestManager.AddRequest(new ConnectRequestOffspringIndulgence()
                    {
                        OffspringIndulgence = new OffspringIndulgence()
                        {
                            RequestId = connectRequest.ParentalNagging.RequestId,
                            RequestType = ERequestType.Data.GetDisplayValue()
                        },
                        Request = new IntegrationResponse[]
                        {
                            new()
                            {
                                Type = "clinicianCallReplacementUpdate",
                                IntegrationId = connectRequest.Request.Integrations[0].ID,
                                RequestId = connectRequest.ParentalNagging.RequestId,
                                Status = true,
                                Details = "Updated clinician replacement list item"
                            }
                        }
                    });
                    return;
                }

                #endregion

                // Request types not handled above are classified here; a status other than the
                // three cases below leads to no action and no reply.
                var status = _responseInterpreter.GetConnectResponseStatus(connectRequest);

                switch (status)
                {
                    case EConnectResponseResult.ResponseOkay:
                        // A successful route also clears any earlier unauthorised state.
                        _requestRouter.RouteRequest(connectRequest, cancellationToken);
                        _errorEmitter.Resolve(EErrorCodes.ConnectCloudUnauthorised);
                        break;
                    case EConnectResponseResult.RequestTooOld:
                        _log.LogInformation("Request too old to process.");
                        // This is the only answer built in the switch; it is posted by the send at
                        // the end of the method.
                        connectResponse = new ConnectRequestOffspringIndulgence()
                        {
                            OffspringIndulgence = new OffspringIndulgence()
                            {
                                RequestId = connectRequest.ParentalNagging.RequestId,
                                RequestType = "SorryIwasAsleep"
                            }
                        };
                        break;
                    case EConnectResponseResult.NotAuthorised:
                        const string unauth =
                            "Not authenticated on Connect - please check token and server availability.";
                        _log.LogError(unauth);
                        // No answer is sent, so the unauthorised code stays raised until a later
                        // reply is classified as okay.
                        _errorEmitter.Emit(new Exception(unauth), EErrorCodes.ConnectCloudUnauthorised);
                        break;
                }
            }

            // Only the RequestTooOld case reaches this point with an answer, because the
            // parse-failure branch returns before it. The answer's own response is handled
            // recursively under the same cancellation check.
            if (connectResponse != null && !cancellationToken.IsCancellationRequested)
            {
                var httpResponse = await _httpClient.SendPostRequest(connectResponse);
                await HandleResponse(httpResponse, cancellationToken);
            }
        }
    }
}
