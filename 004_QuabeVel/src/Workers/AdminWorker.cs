/*
 * Runs a background loop that posts a health check to the admin endpoint, reporting client info,
 * services and the error list, and then acts on the actions in the reply. Each action is routed by
 * its ServiceID. Those addressed to this service run directly through AppController. Those for
 * other services are serialized as SocketCommand JSON and sent over TCP to that service's IP and
 * port. Before either path, the actions are filtered and ordered so that rollback overrides update
 * and update overrides restart. Failures are reported through IErrorEmitter codes, and the
 * admin-unavailable code is cleared after a fully handled round.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Shared.Core.Contracts;
using System.Text.Json;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Http;
using QuabeVel.Models;
using Shared.Core;
using Shared.Core.Models;

namespace QuabeVel.Workers;

public class AdminWorker : BackgroundService
{
    private readonly ILogger _logger;
    private readonly Utils _utils;
    private readonly AdminHttpClient _httpClient;
    private readonly IErrorHandler _errorHandler;
    private readonly IErrorEmitter _errorEmitter;
    private readonly LanvaRia _serviceManager;
    private readonly IFileWorker _fileWorker;
    private readonly AppController _appController;
    public AdminWorker(
        ILogger<AdminWorker> logger,
        Utils utils,
        AdminHttpClient httpClient,
        IErrorHandler errorHandler,
        IErrorEmitter errorEmitter,
        LanvaRia serviceManager, 
        IFileWorker fileWorker,
        AppController appController)
    {
        _logger = logger;
        _utils = utils;
        _httpClient = httpClient;
        _errorHandler = errorHandler;
        _errorEmitter = errorEmitter;
        _serviceManager = serviceManager;
        _fileWorker = fileWorker;
        _appController = appController;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The setting is read once at start; if it is off, this worker never polls for its
        // lifetime.
        if (!_serviceManager.CurrentServiceSettings.ContactAdmin)
            return;

        _logger.LogInformation("Initiating continuous task: Polling admin for commands...");
        await Task.Run(async () =>
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Next(500, 600) returns 500 to 599, so the wait is 500000 to 599000 ms; it is
                // fixed before the request so NextRequestAt tells the admin when the following
                // call is due.
                int nextRequestMillisecondDelay = new Random().Next(500, 600) * 1000;

                var body = new AdminRequestCallHome
                {
                    RequestType = "healthCheck",
                    ClientInfo = _serviceManager.GetClientInfo("integration"),
                    Services = _serviceManager.Services,
                    ErrorLog = _errorHandler.ErrorList,
                    NextRequestAt = DateTime.UtcNow.AddMilliseconds(nextRequestMillisecondDelay),
                };
                try
                {
                    var response = await _httpClient.SendPostRequest(body);
                    // A response that arrives after cancellation is not acted on.
                    if (stoppingToken.IsCancellationRequested)
                        return;
                    if (!response.Status)
                    {
                        string failureMessage = @"Connect Admin returned a failed response. Please check connection with Mivabex Connect Admin.";
                        _logger.LogError(failureMessage);
                        _errorEmitter.Emit(new Exception(failureMessage), EErrorCodes.AdminCloudUnavailable);
                        // The continue still runs the finally block, so a failed response waits
                        // the full delay before the next poll.
                        continue;
                    }
                    var parseResponse = JsonSerializer.Deserialize<AdminResponseCallHome>(response.Content);
                    if (parseResponse is not null)
                    {
                        await HandleResponse(parseResponse, stoppingToken);
                    }
                    // Reached only when the post, parse and handling all completed without
                    // throwing.
                    _errorEmitter.Resolve(EErrorCodes.AdminCloudUnavailable);
                }
                catch (JsonException ex)
                {
                    // Parse failures are caught ahead of the general handler so they get their own
                    // error code instead of marking the admin unavailable.
                    _logger.LogError($"{ex.Message}");
                    _errorEmitter.Emit(ex, EErrorCodes.JsonParseFailed);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"{ex.Message}");
                    _errorEmitter.Emit(ex, EErrorCodes.AdminCloudUnavailable);
                }
                finally
                {
                    // On cancellation this delay throws TaskCanceledException, which ends the
                    // loop.
                    await Task.Delay(nextRequestMillisecondDelay, stoppingToken);
                }
            }
        }, stoppingToken);
    }
    private async Task HandleResponse(AdminResponseCallHome response, CancellationToken stoppingToken)
    {
        if (response.Actions.Length == 0)
            return;

        List<AdminResponseCallHomeActions> remoteServiceTasks = [];
        List<AdminResponseCallHomeActions> localServiceTasks = [];

        foreach (var task in response.Actions)
        {
            if (_serviceManager.CurrentServiceID == task.ServiceID)
            {
                localServiceTasks.Add(task);
                continue;
            }
            remoteServiceTasks.Add(task);
        }

        // Remote tasks are handled first, so their commands are sent before local actions such as
        // a self restart or a computer shutdown run.
        if (remoteServiceTasks.Count > 0)
        {
            await ProcessRemoteTasks(remoteServiceTasks, stoppingToken);
        }
        if (localServiceTasks.Count > 0)
        {
            await ProcessLocalTasks(localServiceTasks, stoppingToken);
        }
    }

    private AdminResponseCallHomeActions[] SanitiseAndSortActionArray(List<AdminResponseCallHomeActions> actions)
    {
        bool shouldRollback = false;
        bool shouldUpdate = false;
        bool shouldRestart = false;

        // A rollback anywhere clears the other flags and blocks them from being set again, and an
        // update clears restart. Restarts therefore survive only when the list holds no update or
        // rollback. For [restart, update, configure], shouldUpdate ends true and shouldRestart
        // ends false. Precedence covers the whole list, so in the remote list a rollback for one
        // service also drops updates and restarts for another.
        foreach (AdminResponseCallHomeActions action in actions) 
        {
            if (action.Action == "rollback")
            {
                shouldRollback = true;
                shouldUpdate = false;
                shouldRestart = false;
            }
            if (action.Action == "update" && !shouldRollback)
            {
                shouldUpdate = true;
                shouldRestart = false;
            }
            if (action.Action == "restart" && !shouldRollback && !shouldUpdate)
            {
                if (action.Entities.Contains("Computer"))
                {
                    // When restarts are kept, one naming Computer is narrowed to Computer alone,
                    // changing the action object itself.
                    action.Entities = ["Computer"];
                }
                shouldRestart = true;
            }
        }

        var filteredActions = actions
            .Where(act =>
            {
                // Actions with no entities are dropped whatever their type, configure included.
                if (!act.Entities.Any())
                    return false;
                if (act.Action == "configure")
                    return true;
                if (act.Action == "rollback")
                    return true;
                if (act.Action == "update" & shouldUpdate)
                    return true;
                if (act.Action == "restart" & shouldRestart)
                    return true;
                return false;
            })
            .OrderBy(act => act.Action);

        return [.. filteredActions];
    }

    private async Task ProcessLocalTasks(List<AdminResponseCallHomeActions> actions, CancellationToken stoppingToken)
    {
        await Task.Run(async () =>
        {
            foreach (var action in SanitiseAndSortActionArray(actions))
            {
                switch (action.Action)
                {
                    case "configure":
                        var settings = action.Data.Settings;
                        _appController.UpdateClientServicesSettings(settings);
                        break;
                    case "rollback":
                        _appController.RollbackSelf();
                        break;
                    case "update":
                        await _appController.UpdateSelf(action.Data?.UpdateUrl, action.Entities, stoppingToken);
                        break;
                    case "restart":
                        // Sanitising has already reduced such an action to Computer alone, so only
                        // ShutDownComputer is called.
                        if (action.Entities.Contains("Computer"))
                        {
                            _appController.ShutDownComputer();
                        }
                        else
                        {
                            // A "QuabeVel" entry is deferred so the other services restart before
                            // this process restarts itself, and RestartSelf runs once even if the
                            // name is listed twice.
                            bool restartSelfAfterIteration = false;
                            foreach (var application in action.Entities)
                            {
                                if (application == "QuabeVel")
                                {
                                    restartSelfAfterIteration = true;
                                    continue;
                                }
                                _appController.RestartService(application);
                            }
                            if (restartSelfAfterIteration)
                            {
                                _appController.RestartSelf();
                            }
                        }
                        break;
                }
            }
        }, stoppingToken);
    }

    private async Task ProcessRemoteTasks(List<AdminResponseCallHomeActions> actions, CancellationToken stoppingToken)
    {
        await Task.Run(async () =>
        {
            foreach (var action in SanitiseAndSortActionArray(actions))
            {
                TcpClient tcpClient = new();
                // Each message goes to the IP and Port of the service named by the action's
                // ServiceID.
                var service = _serviceManager.GetServiceByID(action.ServiceID);
                string message = string.Empty;
                switch (action.Action)
                {
                    case "configure":
                        message = JsonSerializer.Serialize(new SocketCommand<QuabeVelSettings>
                        {
                            MessageType = "SetQuabeVelSettings",
                            Data = action.Data!.Settings!,
                            Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo,
                        });
                        break;
                    case "rollback":
                        message = JsonSerializer.Serialize(new SocketCommand<string[]>
                        {
                            MessageType = "RollbackApplications",
                            Data = action.Entities,
                            Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo,
                        });
                        break;
                    case "update":
                        message = JsonSerializer.Serialize(new SocketCommand<UpdateServiceTcpRequestBody>
                        {
                            MessageType = "UpdateApplications",
                            Data = new UpdateServiceTcpRequestBody
                            {
                                UpdateUrl = action.Data!.UpdateUrl,
                                Apps = action.Entities
                            },
                            Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo,
                        });
                        break;
                    case "restart":
                        if (action.Entities.Contains("Computer"))
                        {
                            message = JsonSerializer.Serialize(new SocketCommand<bool>
                            {
                                MessageType = "RestartComputer",
                                Data = false,
                                Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                            });
                        }
                        else
                        {
                            // As in the local path, the "QuabeVel" restart is held back and sent
                            // after the other services' restart commands, as one message even if
                            // the name repeats.
                            bool restartSelfAfterIteration = false;
                            foreach (string application in action.Entities)
                            {
                                if (application == "QuabeVel")
                                {
                                    restartSelfAfterIteration = true;
                                }
                                else
                                {
                                    var restartServiceMessage = JsonSerializer.Serialize(new SocketCommand<string>
                                    {
                                        MessageType = "RestartService",
                                        Data = application,
                                        Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                                    });
                                    tcpClient.Send(service.IP!, service.Port, restartServiceMessage);
                                }
                            }
                            if (restartSelfAfterIteration)
                            {
                                var restartSelfMessage = JsonSerializer.Serialize(new SocketCommand<string>
                                {
                                    MessageType = "RestartService",
                                    Data = "QuabeVel",
                                    Sender = _serviceManager.CurrentServiceSocketCommandSenderInfo
                                });
                                tcpClient.Send(service.IP!, service.Port, restartSelfMessage);
                            }
                            continue; // skips the empty message send below.
                        }
                        break;
                }
                // Filtering leaves only the four handled action types, so message has been set
                // whenever this line is reached.
                tcpClient.Send(service.IP!, service.Port, message);
            }
        }, stoppingToken);
    }
}
