/*
 * Sets up patient-call listening when calling is active in the current service settings. With call
 * replacement on, it first loads the clinician replacement list from the calling-settings endpoint
 * for the configured PMS provider and site. It then builds a ComPort or Udp listener from
 * MessagingType and starts it. The listener shares the settings, the replacement service, the
 * error emitter and two notifiers, one for the player and one for the cloud. Any exception during
 * setup is logged and emitted as CallListenerInitialisationFailed, and setup is not retried.
 */
using System.Text.Json;
using QuabeVel.Enums;
using QuabeVel.Calling;
using QuabeVel.Contracts;
using QuabeVel.Errors;
using QuabeVel.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Shared.Core.Models;

namespace QuabeVel.Workers;

public class CallingWorker : BackgroundService
{
    private readonly ILogger<CallingWorker> _logger;
    private readonly CallPatientHttpClient _httpClient;
    private readonly QuabeVelSettings _settings;
    private readonly CallingSettingsHttpClient _callingSettingsHttpClient;
    private readonly CallReplacementService _callReplacementService;
    private IErrorEmitter? _errorEmitter;
    private ICallNotifier? _listener;
    public CallingWorker
    (
        ILogger<CallingWorker> logger, 
        LanvaRia serviceManager,
        CallPatientHttpClient httpClient,
        IErrorEmitter errorEmitter,
        CallingSettingsHttpClient callingSettingsHttpClient,
        CallReplacementService callReplacementService
    )
    {
        _logger = logger;
        _settings = serviceManager.CurrentServiceSettings;
        _httpClient = httpClient;
        _errorEmitter = errorEmitter;
        _callingSettingsHttpClient = callingSettingsHttpClient;
        _callReplacementService = callReplacementService;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_settings.CallingSettings.Active)
        {
            return;
        }
        try
        {
            if (_settings.CallingSettings.CallReplacement)
            {
                _logger.LogDebug("Fetching call replacement list.");
                // A missing provider or site is sent as an empty string instead of being left out
                // of the query.
                Dictionary<string, string> queryParams = new()
                {
                    { "provider", _settings.PmsSettings.Provider ?? string.Empty },
                    { "site", _settings.PmsSettings.Site ?? string.Empty }
                };
                var response = await _callingSettingsHttpClient.SendGetRequest(queryParams);
                var callingsettings = JsonSerializer.Deserialize<ICallingSettings>(response.Content);
                // A null result or a null list installs an empty replacement list.
                _callReplacementService.SetClinicianReplacements(callingsettings?.ClinicianReplacementList ?? []);

                _logger.LogInformation($"Initiating continuous task: Listening for patient calls ({_settings.CallingSettings.MessagingType}).");
            }
            // Both notifiers are created before the type check, so an unknown MessagingType
            // discards them unused.
            PlayerNotifier playerNotifier = new PlayerNotifier(_logger, _errorEmitter, stoppingToken);
            CloudNotifier cloudNotifier = new CloudNotifier(_httpClient);
            switch (_settings.CallingSettings.MessagingType)
            {
                case "ComPort":
                    _listener = new ComPortListener(_logger, _settings, _callReplacementService, _errorEmitter, playerNotifier, cloudNotifier, stoppingToken);
                    _logger.LogInformation($"Starting calling service. Listening for ComPort connections...");
                    break;
                case "Udp":
                    _listener = new UdpListener(_logger, _settings, _callReplacementService, _errorEmitter, playerNotifier, cloudNotifier, stoppingToken);
                    _logger.LogInformation($"Starting calling service. Listening for UDP connections...");
                    break;
                default:
                    // An unrecognised MessagingType leaves without starting a listener and without
                    // emitting an error.
                    return;
            }
            _listener.Start();
        }
        catch (Exception ex)
        {
            _logger.LogError($"Calling Worker::Exception thrown: {ex}");
            // Failures in the settings fetch, the parse, listener construction or Start all end up
            // here under a single error code.
            _errorEmitter.Emit(ex, EErrorCodes.CallListenerInitialisationFailed);
        }
    }
}
