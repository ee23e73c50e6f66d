/*
 * Runs as a hosted background service that, when the local PMS settings are active, fetches
 * connection details from the cloud settings endpoint and opens a session for the configured
 * practice system. ExecuteAsync checks Provider and Site, posts them through
 * HandleCloudHttpRequest in a five-second retry loop until settings arrive, builds
 * provider-specific settings and gives them to the session manager. For EmisWeb it authenticates
 * and runs again every five minutes; for SystmOne it probes a socket connection until a reply
 * arrives and, on first activation, queues an activation request carrying the returned DeviceID.
 * Each failure is reported through the error emitter and cleared with Resolve once the matching
 * step succeeds.
 */
using System.Text.Json;
using QuabeVel.Errors;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PmsAdapters.EmisWeb;
using PmsAdapters.Exceptions;
using PmsAdapters.SystmOne;
using Shared.Core;
using Shared.Core.Exceptions;
using Shared.Core.Models;
using QuabeVel.Contracts;
using QuabeVel.Enums;
using QuabeVel.Http;
using QuabeVel.Models;
using PmsAdapters;
using PmsAdapters.Contracts;
using Shared.Core.Contracts;

namespace QuabeVel.Workers
{
    public class SessionWorker : BackgroundService
    {
        private readonly ILogger<SessionWorker> _log;
        private readonly PmsSettingsHttpClient _settingsHttpClient;
        /// <summary>
        /// The worker writes the PMS settings, the EmisWeb session ID and the active connection
        /// into this shared session manager.
        /// </summary>
        private readonly ISessionManager _sessionManager;
        private readonly IErrorEmitter _errorEmitter;
        /// <summary>
        /// Queue for outgoing Connect requests; only the SystmOne first-activation path adds to it.
        /// </summary>
        private readonly IRequestManagerBase<ConnectRequestOffspringIndulgence> _connectRequestManager;
        private readonly QuabeVelSettings _settings;
        private readonly string _secreyKey = "YOUR_SECRET_KEY";

        public SessionWorker(ILogger<SessionWorker> log, LanvaRia serviceManager, PmsSettingsHttpClient settingsHttpClient, ISessionManager sessionManager, IErrorEmitter errorEmitter, IRequestManagerBase<ConnectRequestOffspringIndulgence> connectRequestManager)
        {
            _log = log;
            // Only the current service settings are kept from serviceManager; every provider and
            // activity check below reads this field.
            _settings = serviceManager.CurrentServiceSettings;
            _settingsHttpClient = settingsHttpClient;
            _sessionManager = sessionManager;
            _errorEmitter = errorEmitter;
            _connectRequestManager = connectRequestManager;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // if PM is inactive, don't start session worker (there's no PMS to connect to)
            if (!_settings.PmsSettings.Active) return;
            
            _log.LogInformation("Starting session worker.");
            try
                {
                // Provider and Site both go into the cloud request, so an empty value stops the
                // worker before any network call; the SettingsException lands in the general catch
                // and is emitted as Unknown.
                if (string.IsNullOrEmpty(_settings.PmsSettings.Provider) || string.IsNullOrEmpty(_settings.PmsSettings.Site))
                {
                    throw new SettingsException("Required local application settings missing/invalid. Please provide valid application settings and restart service.");
                }
                
                var request = new ConnectRequestPmsSettings()
                {
                    ServiceID = _settings.ServiceID,
                    Provider = _settings.PmsSettings.Provider,
                    Site = _settings.PmsSettings.Site
                };
                // Serialized once and reused unchanged on every retry.
                var requestData = JsonSerializer.Serialize(request);
                HttpClient.ClientResponse? response = null;
                ConnectResponsePmsSettings? parsedResponse = null;

                // The loop ends only through the break on valid settings or through cancellation.
                while (!stoppingToken.IsCancellationRequested)
                {
                
                    // HandleCloudHttpRequest turns transport exceptions into a response with
                    // Status false, so failures are retried here instead of ending the worker.
                    response = await HandleCloudHttpRequest(requestData);

                    if (!response.Status)
                    {
                        _log.LogError("Request for PMS settings failed. " + response.Content);
                        await Task.Delay(5000);
                    }
                    else
                    {
                        _log.LogInformation($"Successfully connected to {_settings.ClientApi}.");
                        _errorEmitter.Resolve(EErrorCodes.ConnectCloudUnavailable);
                        // Malformed JSON throws JsonException, which ends the worker through the
                        // JsonException catch with the parse-fail code.
                        parsedResponse = JsonSerializer.Deserialize<ConnectResponsePmsSettings>(response.Content);
                        _log.LogDebug("PMS settings retrieved.");
                        // The cloud answered but returned no integration settings for this
                        // service, provider and site, so the request is repeated after five
                        // seconds.
                        if (parsedResponse?.Settings == null)
                        {
                            var errorMessage = "Could not find specified integration details in Connect, please check configuration file.";
                            _log.LogError(errorMessage);
                            _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.ConnectCloudIntegrationSettingsMismatch);
                            await Task.Delay(5000);
                        }
                        else
                        {
                            _log.LogInformation("Retrieved PMS settings.");
                            _errorEmitter.Resolve(EErrorCodes.ConnectCloudIntegrationSettingsMismatch);
                            break;
                        }
                    }
                }

                // parsedResponse stays null when cancellation stops the loop before any response
                // was parsed; throwing routes this to the general catch.
                if (parsedResponse == null) throw new HttpRequestException("No response received from cloud.");
                
                IPmsSettings? pmsSettings = null;
                // Provider is compared as an exact, case-sensitive string; a value other than
                // "EmisWeb" or "SystmOne" matches neither case.
                switch (_settings.PmsSettings.Provider)
                {
                    case "EmisWeb":
                        // EmisWeb takes the address, database, supplier ID and credentials from
                        // the cloud response; the last two arguments are passed as single-space
                        // strings.
                        pmsSettings = new EmisWebSettings(
                            parsedResponse.Settings.ID,
                            _settings.PmsSettings.Provider,
                            parsedResponse.Settings.FileBackAsComment,
                            parsedResponse.Settings.FilterOutVirtualAppointments,
                            parsedResponse.Settings.IpAddress,
                            parsedResponse.Settings.Database,
                            parsedResponse.Settings.SupplierId,
                            parsedResponse.Settings.Username,
                            parsedResponse.Settings.Password,
                            " ",
                            " ");
                        break;
                    case "SystmOne":
                        // SystmOne takes its identifiers, API key and credentials from the
                        // response, while the host and port are passed as fixed values rather than
                        // read from it.
                        pmsSettings = new SystmOneSettings(
                            parsedResponse.Settings.ID,
                            _settings.PmsSettings.Provider,
                            parsedResponse.Settings.FileBackAsComment,
                            parsedResponse.Settings.FilterOutVirtualAppointments,
                            parsedResponse.Settings.Cid,
                            parsedResponse.Settings.TSID,
                            parsedResponse.Settings.Type,
                            parsedResponse.Settings.ApiKey,
                            parsedResponse.Settings.DeviceID,
                            "127.0.0.1",
                            40700,
                            parsedResponse.Settings.Username,
                            parsedResponse.Settings.Password);

                        break;
                }
                
                // Settings reach the session manager before any connection attempt, so they are in
                // place even if connecting fails.
                _sessionManager.CheckAndUpdateSettings(pmsSettings);

                // Each matched branch returns, so the error below is reached only for an
                // unrecognised provider.
                switch (_settings.PmsSettings.Provider)
                {
                    case "EmisWeb":
                        await MaintainEmisSession(pmsSettings, stoppingToken);
                        return;
                    case "SystmOne":
                        await TestSystmOneConnection(pmsSettings, stoppingToken);
                        return;
                }

                 var errorMessage2 = "Settings invalid: Provider does not match available PMS providers.";
                 _log.LogError(errorMessage2);
                 _errorEmitter.Emit(new Exception(errorMessage2), EErrorCodes.PmsConnectionFailed);
            }
            catch (JsonException e)
            {
                _log.LogError($"${nameof(JsonException)} thrown: {e}");
                _errorEmitter.Emit(e, EErrorCodes.ConnectCloudIntegrationSettingsParseFail);
            }
            catch (PmsAuthenticationException e)
            {
                _log.LogError($"${nameof(PmsAuthenticationException)} thrown: {e}");
                _errorEmitter.Emit(e, EErrorCodes.PmsAuthenticationFailed);
            }
            catch (Exception e)
            {
                _log.LogError($"Exception thrown: {e}");
                _errorEmitter.Emit(e, EErrorCodes.Unknown);
            }
        }

        /// <summary>
        /// Wraps the POST so callers always get a ClientResponse: any exception is logged, emitted
        /// as ConnectCloudUnavailable and replaced by a failed response with content "ERROR". An
        /// HttpRequestException keeps its status code, so a 503 failure gives status 503, and one
        /// without a code gives 0, as do all other exceptions.
        /// </summary>
        private async Task<HttpClient.ClientResponse> HandleCloudHttpRequest(string requestData)
        {
            try
            {
                return await _settingsHttpClient.SendPostRequest(requestData);
            }
            catch (HttpRequestException e)
            {
                _log.LogError($"HTTP request exception thrown: {e}");
                _errorEmitter.Emit(e, EErrorCodes.ConnectCloudUnavailable);
                return new HttpClient.ClientResponse("ERROR", false, (int)(e.StatusCode ?? 0));
            }
            catch (Exception e)
            {
                _log.LogError($"Exception thrown: {e}");
                _errorEmitter.Emit(e, EErrorCodes.ConnectCloudUnavailable);
                return new HttpClient.ClientResponse("ERROR", false, 0);
            }
        }

        /// <summary>
        /// Authenticates with EmisWeb, stores the session ID and connector, then waits 300000 ms,
        /// five minutes, and runs again. An authentication failure is emitted but does not stop the
        /// next round.
        /// </summary>
        private async Task MaintainEmisSession(IPmsSettings settings, CancellationToken cancellationToken)
        {
            try
            {
                var emisSettings = (EmisWebSettings)settings;
                // Authenticate returns the session ID and connector through out parameters; any
                // exception it throws is reported by the catch below as an unknown authentication
                // failure.
                EmisWebInitialiser.Authenticate(emisSettings, out string? sessionId, out var emisWebConnector);
                _sessionManager.SessionId = sessionId;
                _sessionManager.Connection = emisWebConnector;
                _log.LogCritical("Session Worker initialised, connection with EmisWeb established.");
                _errorEmitter.Resolve(EErrorCodes.PmsAuthenticationFailed);
            }
            catch (Exception)
            {
                var errorMessage = "Unknown exception thrown whilst attempting to authenticate with Emis.";
                _log.LogError(errorMessage);
                _errorEmitter.Emit(new PmsException(errorMessage), EErrorCodes.PmsAuthenticationFailed);
            }

            try
            {
                // Cancellation during this wait throws TaskCanceledException, which the empty
                // catch swallows, so shutdown ends the cycle without logging an error.
                await Task.Delay(300000, cancellationToken);

                if (!cancellationToken.IsCancellationRequested)
                {
                    MaintainEmisSession(settings, cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Creates a SystmOne socket connector, stores it as the session connection and sends a
        /// GetFunctions request until a reply confirms the link.
        /// </summary>
        private async Task TestSystmOneConnection(IPmsSettings pmsSettings, CancellationToken cancellationToken)
        {
            var settings = (SystmOneSettings)pmsSettings;
            _sessionManager.Connection = new SystmOneSocketConnector(settings.HostName, settings.Port, cancellationToken);
            // The request text, including its RequestUID, is built once, so every retry sends the
            // same GUID; an unset DeviceID is sent as an empty element.
            var requestXml =
                $@"<?xml version=""1.0"" encoding=""UTF-8""?><ClientIntegrationRequest>
<APIKey>{settings.ApiKey}</APIKey>
<DeviceID>{settings.DeviceID ?? string.Empty}</DeviceID>
<DeviceVersion>ONEandALL</DeviceVersion>
<RequestUID>{Guid.NewGuid().ToString()}</RequestUID>
<Function>GetFunctions</Function>
<FunctionVersion>1.0</FunctionVersion>
<FunctionParameters></FunctionParameters>
</ClientIntegrationRequest>";
            var responseXml = string.Empty;
            var errorMessage = string.Empty;
            // Retries every five seconds until a non-empty reply arrives or shutdown is requested.
            // If cancellation ends the loop first, responseXml stays empty and nothing below runs.
            while (string.IsNullOrEmpty(responseXml) && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The cast holds because Connection was set to a SystmOneSocketConnector just
                    // above.
                    responseXml = ((SystmOneSocketConnector)_sessionManager.Connection).SystmOneSendReceive(requestXml);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // errorMessage is never cleared between attempts, so a later empty reply
                    // without an exception reports the last exception's message.
                    errorMessage = "Socket exception thrown whilst attempting to connect to SystmOne. Please check SystmOne is open and logged in.";
                }
                catch (Exception)
                {
                    errorMessage = "Unknown exception thrown whilst attempting to connect to SystmOne. Please check SystmOne is open and logged in.";
                }

                if (string.IsNullOrEmpty(responseXml))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = "Could not establish connection with SystmOne, retrying in 5 seconds...";
                    }

                    _log.LogError(errorMessage);
                    _errorEmitter.Emit(new PmsException(errorMessage), EErrorCodes.PmsConnectionFailed);
                    // Cancellation during this wait throws out of the method rather than ending
                    // the loop normally.
                    await Task.Delay(5000, cancellationToken);
                }
                else
                {
                    _errorEmitter.Resolve(EErrorCodes.PmsConnectionFailed);
                }
            }

            if (string.IsNullOrEmpty(responseXml))
            {
                return;
            }

            _log.LogCritical("Session Worker initialised, connection with SystmOne established.");
            
            // An empty DeviceID marks the first activation: the ID in the reply is stored on the
            // settings, pushed back to the session manager, and an "activate" request carrying
            // those settings is queued for Connect.
            if (string.IsNullOrEmpty(settings.DeviceID))
            {
                _log.LogInformation("Successful PMS activation, sending DeviceID back to Connect");
                // The reply XML is parsed only to read the DeviceID assigned by SystmOne.
                var responseObject = XmlParser<SystmOneDataRequestBase>.ParseFromString(responseXml);
                settings.DeviceID = responseObject.DeviceID;
                _log.LogDebug("DeviceID: " + settings.DeviceID);
                _sessionManager.CheckAndUpdateSettings(settings);
            
                // add activation request to request manager to prepare to send to connect
                var activationRequest = new ConnectRequestOffspringIndulgence
                {
                    OffspringIndulgence = new OffspringIndulgence { RequestType = "activate" },
                    Request = settings
                };
                
                _connectRequestManager.AddRequest(activationRequest);   
            }
        }
    }
}
