/*
 * Loads the list of connected services from the service controller and shows it together with the
 * time of the last successful load. The constructor fetches once, and GetUpdateCommand fetches
 * again on request. Both go through GetConnectedServices, which runs the fetch on a task started
 * with the shared stopping token and reports the start, success or failure as alerts.
 */
using JalteZa.Contracts;
using JalteZa.Core;
using Shared.Core.Contracts;
using IServiceController = JalteZa.Contracts.IServiceController;
using Shared.Core.Models;
using System.Windows.Input;
using JalteZa.Enums;

namespace JalteZa.MVVM.ViewModel
{
    public class ConnectedServices : Core.ViewModel
    {
        private readonly IServiceController _serviceController;
        private readonly IAlertService _alertService;
        /// <summary>
        /// Null until the first fetch succeeds.
        /// </summary>
        private MivabexService[] _services;
        private string _lastUpdate;
        private CancellationToken _stoppingToken;

        public MivabexService[] Services
        {
            get { return _services; }
            set
            {
                _services = value;
                OnPropertyChanged(nameof(Services));
            }
        }

        public string LastUpdate
        {
            get { return _lastUpdate; }
            set
            {
                _lastUpdate = value;
                OnPropertyChanged(nameof(LastUpdate));
            }
        }

        public ICommand GetUpdateCommand { get; set; }

        public ConnectedServices(IServiceController serviceController, IAlertService alertService, ICancellationTokenService cancellationTokenService) 
        {
            _serviceController = serviceController;
            _alertService = alertService;
            _stoppingToken = cancellationTokenService.Token;

            // The command parameter is ignored.
            GetUpdateCommand = new RelayCommand(o =>
            {
                GetConnectedServices();
            });

            GetConnectedServices();
        }

        private void GetConnectedServices()
        {
            // An async lambda passed to Task makes an async void delegate, so the task completes
            // at the first await; a failed fetch is caught here and shown as an alert.
            var task = new Task(async () =>
            {
                try
                {
                    _alertService.SendMessage("Requested connected service update.", MessageType.Info, 5000);
                    // Services and LastUpdate change only when the fetch succeeds; after a failure
                    // the previous list and time stay on screen.
                    Services = await _serviceController.GetConnectedServices(); 
                    _alertService.SendMessage("Updated list of connected services.", MessageType.Success, 5000);
                    // Uses the local clock in the current culture's short time format.
                    LastUpdate = "Last updated at: " + DateTime.Now.ToShortTimeString();
                }
                catch (Exception ex)
                {
                    _alertService.SendMessage($"Failed to update connected services. Exception: {ex.Message}", MessageType.Error, 5000);
                }
            }, _stoppingToken);

            task.Start();
        }
    }
}
