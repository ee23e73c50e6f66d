/*
 * Shows a status page for the local QuabeVel setup and passes start, stop, restart and kill
 * requests on to the service controller. Two event subscriptions drive the display.
 * SettingsUpdated feeds OnSettingsUpdate, which turns the settings into site, function, PMS,
 * logging and debug text. ServicesStatusUpdated feeds OnServicesStatusUpdate, which maps numeric
 * statuses to words and decides whether client services may be restarted. The constructor also
 * applies the current settings once, since no update event has arrived yet, and reads admin
 * privileges a single time.
 */
using JalteZa.Contracts;
using JalteZa.Core;
using JalteZa.Enums;
using JalteZa.Services;
using Shared.Core.Contracts;
using IServiceController = JalteZa.Contracts.IServiceController;
using Shared.Core.Models;
using System.Windows;
using System.Windows.Input;

namespace JalteZa.MVVM.ViewModel
{
    public class AppController : Core.ViewModel
    {
        private readonly IServiceController _serviceController;
        private readonly ICancellationTokenService _cancellationTokenService;
        private readonly IAlertService _alertService;

        private bool _hasAdminPrivileges;
        private bool _canRestartClientServices;
        /// <summary>
        /// Every display string starts as "-", the same placeholder the handlers use when there is
        /// no data.
        /// </summary>
        private string _quabeVelStatus = "-";
        /// <summary>
        /// Set from settings only in the constructor; later settings updates change the display
        /// text but not this flag.
        /// </summary>
        private bool _isConfigured;
        private string _site = "-";
        private string _functions = "-";
        private string _debug = "-";
        private bool _isDebugEnabled;
        private string _logging = "-";
        private bool _isLoggingEnabled;
        private string _thirdPartyServices = "-";
        private string _machineName = "-";
        private string _pmsProvider = "-";

        public bool HasAdminPrivileges
        {
            get { return _hasAdminPrivileges; }
            set
            {
                _hasAdminPrivileges = value;
                OnPropertyChanged(nameof(HasAdminPrivileges));
            }
        }

        public bool CanRestartClientServices
        {
            get { return _canRestartClientServices; }
            set
            {
                _canRestartClientServices = value;
                OnPropertyChanged(nameof(CanRestartClientServices));
            }
        }

        public string QuabeVelStatus
        {
            get { return _quabeVelStatus; }
            set
            {
                _quabeVelStatus = value;
                OnPropertyChanged(nameof(QuabeVelStatus));
            }
        }

        public bool IsConfigured
        {
            get { return _isConfigured; }
            set
            {
                _isConfigured = value;
                OnPropertyChanged(nameof(IsConfigured));
            }
        }

        public string Site
        {
            get { return _site; }
            set
            {
                _site = value;
                OnPropertyChanged(nameof(Site));
            }
        }

        public string Functions
        {
            get { return _functions; }
            set
            {
                _functions = value;
                OnPropertyChanged(nameof(Functions));
            }
        }

        public string Debug
        {
            get { return _debug; }
            set
            {
                _debug = value;
                OnPropertyChanged(nameof(Debug));
            }
        }

        public bool IsDebugEnabled
        {
            get { return _isDebugEnabled; }
            set
            {
                _isDebugEnabled = value;
                OnPropertyChanged(nameof(IsDebugEnabled));
            }
        }

        public string Logging
        {
            get { return _logging; }
            set
            {
                _logging = value;
                OnPropertyChanged(nameof(Logging));
            }
        }

        public bool IsLoggingEnabled
        {
            get { return _isLoggingEnabled; }
            set
            {
                _isLoggingEnabled = value;
                OnPropertyChanged(nameof(IsLoggingEnabled));
            }
        }

        public string ThirdPartyServices
        {
            get { return _thirdPartyServices; }
            set
            {
                _thirdPartyServices = value;
                OnPropertyChanged(nameof(ThirdPartyServices));
            }
        }

        public string MachineName
        {
            get { return _machineName; }
            set
            {
                _machineName = value;
                OnPropertyChanged(nameof(MachineName));
            }
        }

        public string PmsProvider
        {
            get { return _pmsProvider; }
            set
            {
                _pmsProvider = value;
                OnPropertyChanged(nameof(PmsProvider));
            }
        }


        public ICommand ServiceControlCommand { get; set; }

        public AppController(IAppSettingsService appSettingsService, IServiceController serviceController, IAlertService alertService, ICancellationTokenService cancellationTokenService)
        {
            _cancellationTokenService = cancellationTokenService;
            _alertService = alertService;

            appSettingsService.SettingsUpdated += OnSettingsUpdate;

            QuabeVelSettings? settings = appSettingsService.Settings;

            // True when at least one of integration, contact admin, calling or PMS is active, and
            // false for null settings; for example integration off and calling on gives true.
            _isConfigured = false;
            if (settings is not null)
            {
                if (settings.IntegrationSettings.Active)
                    _isConfigured = true;

                if (settings.ContactAdmin)
                    _isConfigured = true;

                if (settings.CallingSettings.Active)
                    _isConfigured = true;

                if (settings.PmsSettings.Active)
                    _isConfigured = true;
            }

            _serviceController = serviceController;
            // Called directly with a null sender to fill the display from the settings read above;
            // with null settings MachineName and PmsProvider keep their initial "-".
            OnSettingsUpdate(null, settings);

            // The status text stays "-" until the controller raises its first update.
            serviceController.ServicesStatusUpdated += OnServicesStatusUpdate;


            ServiceControlCommand = new RelayCommand(HandleServiceControlCommand);

            // Read once at construction and not refreshed afterwards.
            HasAdminPrivileges = PrivilegeDetection.HasAdminPrivileges();
        }

        /// <summary>
        /// The command parameter is "Action:ServiceName", for example
        /// "Restart:QuabeVel" gives action "Restart" and name "QuabeVel". A
        /// parameter with no colon fails when index 1 is read.
        /// </summary>
        private void HandleServiceControlCommand(object command)
        {
            // The cast fails for a parameter that is not a string, and an action other than the
            // four cases below is ignored with no alert.
            string[] commandList = ((string)command).Split(":");

            switch (commandList[0])
            {
                case "Start":
                    // Each alert is sent before the controller call, so it appears even if that
                    // call then throws.
                    _alertService.SendMessage($"Started { commandList[1] } service.", MessageType.Success, 5000);
                    _serviceController.StartService(commandList[1]);
                    break;
                case "Stop":
                    _alertService.SendMessage($"Stopped { commandList[1] } service.", MessageType.Success, 5000);
                    _serviceController.StopService(commandList[1]);
                    break;
                case "Restart":
                    _alertService.SendMessage($"Restarted { commandList[1] } service.", MessageType.Success, 5000);
                    _serviceController.RestartService(commandList[1]);
                    break;
                case "Kill":
                    _alertService.SendMessage($"Killed { commandList[1] } process.", MessageType.Success, 5000);
                    _serviceController.KillService(commandList[1]);
                    break;
            }
        }

        /// <summary>
        /// Null settings reset only Site, Functions, Debug and Logging; PmsProvider, MachineName
        /// and the two enabled flags keep their last values.
        /// </summary>
        private void OnSettingsUpdate(object? sender, QuabeVelSettings? settings)
        {
            if (settings is null)
            {
                Site = "-";
                Functions = "-";
                Debug = "-";
                Logging = "-";
                return;
            }

            // Active features are collected in a fixed order: Integrate, PMS, Calling; integration
            // and calling on gives "Integrate, Calling", and none on gives "-".
            List<string> functions = new List<string>();
            if (settings.IntegrationSettings.Active)
            {
                Site = "Primary";
                functions.Add("Integrate");
            }
            else
            {
                Site = "Secondary";
            }

            if (settings.PmsSettings.Active)
                functions.Add("PMS");

            if (settings.CallingSettings.Active)
                functions.Add("Calling");

            Site = settings.IntegrationSettings.Active ? "Primary" : "Secondary";
            Functions = functions.Count > 0 ? String.Join(", ", functions) : "-";
            // Inactive PMS shows "n/a", active PMS with a null provider shows "-", and otherwise
            // the provider string is shown.
            PmsProvider = !settings.PmsSettings.Active ? "n/a" : settings.PmsSettings.Provider is null ? "-" : settings.PmsSettings.Provider;
            // Taken from the local machine rather than from the settings.
            MachineName = Environment.MachineName;

            // Each text and its matching flag are set together so both views of logging and debug
            // stay in step.
            if (settings.WriteLogs)
            {
                Logging = "Enabled"; IsLoggingEnabled = true;
            }
            else
            {
                Logging = "Disabled"; IsLoggingEnabled = false;
            }

            if (settings.Debug)
            {
                Debug = "Enabled"; IsDebugEnabled = true;
            }
            else
            {
                Debug = "Disabled"; IsDebugEnabled = false;
            }
        }

        private void OnServicesStatusUpdate(object? sender, ServiceStatusSummary statuses)
        {
            // Status 5 and any value outside 1 to 7 show "Unknown"; for example 4 gives "Online".
            Func<int, string> convertStatus = (int status) =>
            {
                return status switch
                {
                    1 => "Offline",
                    2 => "Starting",
                    3 => "Stopping",
                    4 => "Online",
                    6 => "Pausing",
                    7 => "Paused",
                    _ => "Unknown"
                };
            };

            QuabeVelStatus = convertStatus((int)statuses.QuabeVel);
            // Only the QuabeVel status being "Online" allows client services to be restarted;
            // every other text, "Unknown" included, disables it.
            if (QuabeVelStatus == "Online")
            {
                CanRestartClientServices = true;
            }
            else
            {
                CanRestartClientServices = false;
            }

            List<string> thirdPartyServices = new List<string>();
            // Any positive status counts as present, whatever state it stands for; zero or a
            // negative value leaves the entry out.
            if ((int)statuses.TeamViewer > 0)
            {
                thirdPartyServices.Add("TeamViewer");
            }

            // With none found the text goes back to "-".
            ThirdPartyServices = thirdPartyServices.Count > 0 ? String.Join(", ", thirdPartyServices) : "-";
        }
    }
}
