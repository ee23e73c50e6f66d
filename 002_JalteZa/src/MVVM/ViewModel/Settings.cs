/*
 * Edits the application settings held by IAppSettingsService. The constructor loads the current
 * settings and reloads them whenever SettingsUpdated fires. SaveSettings builds a new
 * QuabeVelSettings from the properties, clearing the fields of any inactive PMS or calling
 * section, and hands it to SetSettings with an alert for either outcome. Several setters cascade:
 * ClientID rewrites ClientApi, and CallingActive sets or clears the calling fields.
 * CallingMessagingType picks a default CallingPort. Calling devices are edited through a small
 * form and identified by their IP. CanRestartClientServices is true under admin privileges;
 * otherwise it follows service status events.
 */
using JalteZa.Contracts;
using JalteZa.Core;
using JalteZa.Enums;
using Shared.Core.Models;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.Json;
using System.Windows.Input;

namespace JalteZa.MVVM.ViewModel
{
    public class Settings : Core.ViewModel
    {
        private readonly IAppSettingsService _appSettingsService;
        private readonly IAlertService _alertService;

        private bool _manualEntry = true;
        /// <summary>
        /// Not exposed to the view. It keeps the loaded ServiceID, or a new Guid when no settings
        /// exist, and is written back on save.
        /// </summary>
        private Guid _serviceID;
        private string _mivabexApi = string.Empty;
        private bool _contactAdmin;
        private int _port;
        private string _clientID = string.Empty;
        private string _clientApi = string.Empty;
        private bool _debug;
        private bool _writeLogs;
        private bool _integrationSettingsActive;
        private bool _pmsActive;
        private string _pmsProvider = string.Empty;
        private string _pmsSite = string.Empty;
        private bool _callingActive;
        private bool _callingCallNotifyCloud;
        private string _callingMessagingType = string.Empty;
        private int _callingPort;

        /// <summary>
        /// These two values are compared with CallingMessagingType. They decide the default
        /// CallingPort and whether the baud rate is saved.
        /// </summary>
        public const string COM_PORT_MESSAGE_TYPE = "ComPort";
        public const string UDP_MESSAGE_TYPE = "Udp";

        /// <summary>
        /// 9600 is also what LoadSettings uses when the stored baud rate is 0 or less.
        /// </summary>
        private int _callingBaudRate = 9600;
        /// <summary>
        /// This is a plain field, so assigning it raises no change notification; only LoadSettings
        /// sets it and SaveSettings reads it.
        /// </summary>
        public bool CallingBeep = true;

        /// <summary>
        /// Starts as an empty array, not null, so the LINQ calls in EditDevice and RemoveDevice
        /// have a sequence to work on.
        /// </summary>
        private CallingDevice[] _callingDevices = Array.Empty<CallingDevice>();

        private bool _showDeviceForm = false;

        private string _newDeviceName = string.Empty;

        private string _newDeviceIP = string.Empty;

        /// <summary>
        /// ResetDeviceForm restores this same default port.
        /// </summary>
        private int _newDevicePort = 7473;

        private bool _canRestartClientServices;

        private string _newDeviceType = string.Empty;

        private string _newDeviceAllowedHosts = string.Empty;

        public ICommand SaveSettingsCommand { get; set; }

        public ICommand ShowAddDeviceCommand { get; set; }
        public ICommand CancelAddDeviceCommand { get; set; }
        public ICommand AddDeviceCommand { get; set; }
        public ICommand SaveAndAddDeviceCommand { get; set; }
        public ICommand EditDeviceCommand { get; set; }
        public ICommand RemoveDeviceCommand { get; set; }
        public ICommand MessageTypeChangedCommand { get; set; }
        public ICommand MivabexClientIdChangedCommand { get; set; }

        public bool CanRestartClientServices
        {
            get { return _canRestartClientServices; }
            set
            {
                _canRestartClientServices = value;
                OnPropertyChanged(nameof(CanRestartClientServices));
            }
        }


        public bool ManualEntry
        {
            get { return _manualEntry; }
            set
            {
                _manualEntry = value;
                OnPropertyChanged(nameof(ManualEntry));
            }
        }

        public string MivabexApi
        {
            get { return _mivabexApi; }
            set
            {
                _mivabexApi = value;
                OnPropertyChanged(nameof(MivabexApi));
            }
        }

        public bool ContactAdmin
        {
            get { return _contactAdmin; }
            set
            {
                _contactAdmin = value;
                OnPropertyChanged(nameof(ContactAdmin));
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// Every assignment rewrites ClientApi from the new ID, which also wipes a hand-edited API
        /// address. LoadSettings sets ClientApi right after ClientID, so a stored ClientApi wins
        /// over the derived one.
        /// </summary>
        public string ClientID
        {
            get { return _clientID; }
            set
            {
                _clientID = value;
                ClientApi = $"https://{value}.mivabex.example/api";
                OnPropertyChanged(nameof(ClientID));
            }
        }

        public string ClientApi
        {
            get { return _clientApi; }
            set
            {
                _clientApi = value;
                OnPropertyChanged(nameof(ClientApi));
            }
        }

        public bool Debug
        {
            get { return _debug; }
            set
            {
                _debug = value;
                OnPropertyChanged(nameof(Debug));
            }
        }

        public bool WriteLogs
        {
            get { return _writeLogs; }
            set
            {
                _writeLogs = value;
                OnPropertyChanged(nameof(WriteLogs));
            }
        }

        public bool IntegrationSettingsActive
        {
            get { return _integrationSettingsActive; }
            set
            {
                _integrationSettingsActive = value;
                OnPropertyChanged(nameof(IntegrationSettingsActive));
            }
        }

        public bool PmsActive
        {
            get { return _pmsActive; }
            set
            {
                _pmsActive = value;
                OnPropertyChanged(nameof(PmsActive));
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

        public string PmsSite
        {
            get { return _pmsSite; }
            set
            {
                _pmsSite = value;
                OnPropertyChanged(nameof(PmsSite));
            }
        }

        /// <summary>
        /// Turning calling on chooses Udp when PmsProvider has one specific value, and ComPort
        /// otherwise. The CallingMessagingType setter then picks the port. Turning it off clears
        /// the calling fields. CallingPort is zeroed after CallingMessagingType is emptied, because
        /// emptying the type would otherwise leave the port at 1.
        /// </summary>
        public bool CallingActive
        {
            get { return _callingActive; }
            set
            {
                _callingActive = value;

                if (value)
                {
                    CallingMessagingType = PmsProvider == "EmisWeb" ? UDP_MESSAGE_TYPE : COM_PORT_MESSAGE_TYPE;
                }
                else
                {
                    CallingCallNotifyCloud = false;
                    CallingMessagingType = string.Empty;
                    CallingPort = 0;
                    CallingDevices = Array.Empty<CallingDevice>();
                }

                OnPropertyChanged(nameof(CallingActive));
            }
        }

        public bool CallingCallNotifyCloud
        {
            get { return _callingCallNotifyCloud; }
            set
            {
                _callingCallNotifyCloud = value;
                OnPropertyChanged(nameof(CallingCallNotifyCloud));
            }
        }

        public string CallingMessagingType
        {
            get { return _callingMessagingType; }
            set
            {
                _callingMessagingType = value;

                // Any value other than "Udp", including an empty string, gives port 1; for example
                // "ComPort" → 1 and "Udp" → 8089.
                if (value == UDP_MESSAGE_TYPE)
                {
                    CallingPort = 8089;
                }
                else
                {
                    CallingPort = 1;
                }

                OnPropertyChanged(nameof(CallingMessagingType));
            }
        }

        public int CallingPort
        {
            get { return _callingPort; }
            set
            {
                _callingPort = value;
                OnPropertyChanged(nameof(CallingPort));
            }
        }

        public int CallingBaudRate
        {
            get { return _callingBaudRate; }
            set
            {
                _callingBaudRate = value;
                OnPropertyChanged(nameof(CallingBaudRate));
            }
        }

        public CallingDevice[] CallingDevices
        {
            get { return _callingDevices; }
            set
            {
                _callingDevices = value;
                OnPropertyChanged(nameof(CallingDevices));
            }
        }

        public bool ShowDeviceForm
        {
            get { return _showDeviceForm; }
            set
            {
                _showDeviceForm = value;
                OnPropertyChanged(nameof(ShowDeviceForm));
            }
        }

        public string NewDeviceName
        {
            get { return _newDeviceName; }
            set
            {
                _newDeviceName = value;
                OnPropertyChanged(nameof(NewDeviceName)); 
            }
        }

        public string NewDeviceIP
        {
            get { return _newDeviceIP; }
            set
            {
                _newDeviceIP = value; 
                OnPropertyChanged(nameof(NewDeviceIP));
            }
        }

        public int NewDevicePort
        {
            get { return _newDevicePort; }
            set
            {
                _newDevicePort = value; 
                OnPropertyChanged(nameof(NewDevicePort));
            }
        }

        public string NewDeviceType
        {
            get { return _newDeviceType; }
            set
            {
                // Null or empty values are ignored. ResetDeviceForm's empty assignment therefore
                // leaves the previous type in place, and AddDevice's type check then still sees
                // it.
                if (string.IsNullOrEmpty(value)) return;
                _newDeviceType = value; 
                OnPropertyChanged(nameof(NewDeviceType));
            }
        }

        public string NewDeviceAllowedHosts
        {
            get { return _newDeviceAllowedHosts; }
            set
            {
                _newDeviceAllowedHosts = value; 
                OnPropertyChanged(nameof(NewDeviceAllowedHosts));
            }
        }

        /// <summary>
        /// The commands capture this instance and read _appSettingsService and _alertService only
        /// when run, so assigning those fields after creating the commands is harmless.
        /// </summary>
        public Settings(IAppSettingsService settingsService, IAlertService alertService, IServiceController serviceController)
        {
            SaveSettingsCommand = new RelayCommand(SaveSettings);

            ShowAddDeviceCommand = new RelayCommand((o) => { ShowDeviceForm = true; });
            CancelAddDeviceCommand = new RelayCommand((o) => { ResetDeviceForm(); ShowDeviceForm = false; });

            // AddDeviceCommand closes the form after adding; SaveAndAddDeviceCommand below keeps
            // it open for the next entry.
            AddDeviceCommand = new RelayCommand((o) =>
            {
                AddDevice();
                ResetDeviceForm();
                ShowDeviceForm = false;
            });

            SaveAndAddDeviceCommand = new RelayCommand((o) =>
            {
                AddDevice();
                ResetDeviceForm();
            });
            // The command parameter is a device IP string; devices are keyed by IP, so every
            // device sharing that IP is affected.
            RemoveDeviceCommand = new RelayCommand((ip) => RemoveDevice((string)ip));
            EditDeviceCommand = new RelayCommand((ip) => EditDevice((string)ip));

            // This recomputes ClientApi the same way the ClientID setter does, for changes that do
            // not go through that setter.
            MivabexClientIdChangedCommand = new RelayCommand((o) => { ClientApi = $"https://{ClientID}.mivabex.example/api"; });

            _appSettingsService = settingsService;
            _alertService = alertService;

            // Settings load straight away. Each SettingsUpdated event reloads them, replacing any
            // unsaved edits in the form.
            LoadSettings(settingsService.Settings);

            settingsService.SettingsUpdated += (sender, settings) =>
            {
                LoadSettings(settings);
            };

            // With admin privileges the flag is set once and never changes. Otherwise it follows
            // each status update: Running makes it true and any other status makes it false, and
            // it changes only when it differs.
            if (PrivilegeDetection.HasAdminPrivileges())
            {
                CanRestartClientServices = true;
            }
            else
            {
                CanRestartClientServices = false;

                serviceController.ServicesStatusUpdated += (sender, statusUpdate) =>
                {
                    if (statusUpdate.QuabeVel == ServiceControllerStatus.Running && !CanRestartClientServices)
                    {
                        CanRestartClientServices = true;
                    }
                    else if (statusUpdate.QuabeVel != ServiceControllerStatus.Running && CanRestartClientServices)
                    {
                        CanRestartClientServices = false;
                    }
                };
            }
        }

        /// <summary>
        /// With null, only the service ID and the 7470 port are set; every other property keeps its
        /// current value.
        /// </summary>
        private void LoadSettings(QuabeVelSettings? settings)
        {
            if (settings == null)
            {
                _serviceID = Guid.NewGuid();
                Port = 7470;
            }
            else
            {
                _serviceID = settings.ServiceID;
                MivabexApi = settings.MivabexApi;
                ContactAdmin = settings.ContactAdmin;
                Port = settings.Port;
                ClientID = settings.ClientID;
                ClientApi = settings.ClientApi;
                Debug = settings.Debug;
                WriteLogs = settings.WriteLogs;

                // IntegrationSettings, PmsSettings and CallingSettings are dereferenced without a
                // null check, so a non-null settings object must carry all three.
                IntegrationSettingsActive = settings.IntegrationSettings.Active;

                PmsActive = settings.PmsSettings.Active;
                PmsProvider = settings.PmsSettings.Provider ?? string.Empty;
                PmsSite = settings.PmsSettings.Site ?? string.Empty;

                // The order matters. PmsProvider is loaded first so the CallingActive setter sees
                // it. The stored messaging type and port are assigned after CallingActive, so they
                // replace the defaults its setter picks.
                CallingActive = settings.CallingSettings.Active;
                CallingCallNotifyCloud = settings.CallingSettings.CallNotifyCloud;
                CallingMessagingType = settings.CallingSettings.MessagingType ?? string.Empty;
                CallingPort = settings.CallingSettings.Port;
                CallingBaudRate = settings.CallingSettings.BaudRate > 0 ? settings.CallingSettings.BaudRate : 9600;
                CallingBeep = settings.CallingSettings.Beep;
                CallingDevices = settings.CallingSettings.Devices ?? new CallingDevice[] { };
            }
        }

        /// <summary>
        /// Both API addresses get "/api" appended unless they already end with it; for example, a
        /// value ending in ".../v1" becomes ".../v1/api". An inactive PMS section saves null
        /// provider and site. An inactive calling section saves zeros, nulls and no devices. Baud
        /// rate is saved only for active ComPort calling, so active Udp calling saves 0.
        /// </summary>
        private void SaveSettings(object o)
        {
            QuabeVelSettings settings = new()
            {
                ServiceID = _serviceID,
                MivabexApi = MivabexApi.EndsWith("/api")
                    ? MivabexApi
                    : $"{MivabexApi}/api",
                ContactAdmin = ContactAdmin,
                Port = Port,
                ClientID = ClientID,
                ClientApi = ClientApi.EndsWith("/api")
                    ? ClientApi
                    : $"{ClientApi}/api",
                Debug = Debug,
                WriteLogs = WriteLogs,
                IntegrationSettings = new IntegrationSettings
                {
                    Active = IntegrationSettingsActive
                },
                PmsSettings = new PmsSettings
                {
                    Active = PmsActive,
                    Provider = PmsActive ? PmsProvider : null,
                    Site = PmsActive ? PmsSite : null,
                },
                CallingSettings = new CallingSettings
                {
                    Active = CallingActive,
                    CallNotifyCloud = CallingActive ? CallingCallNotifyCloud : false,
                    MessagingType = CallingActive ? CallingMessagingType : null,
                    Port = CallingActive ? CallingPort : 0,
                    BaudRate = !CallingActive ? 0 : CallingMessagingType == COM_PORT_MESSAGE_TYPE ? CallingBaudRate : 0,
                    Beep = CallingActive ? CallingBeep : false,
                    Devices = CallingActive ? CallingDevices : new CallingDevice[] { }
                }
            };

            // Only SetSettings is guarded. On failure an error alert is sent and the method
            // returns before the success alert.
            try
            {
                _appSettingsService.SetSettings(settings);
            }
            catch (Exception ex)
            {
                _alertService.SendMessage($"Failed to update settings. Exception: {ex.Message}", MessageType.Error, 5000);
                return;
            }
            _alertService.SendMessage("Settings have been updated.", MessageType.Success, 5000);
        }

        /// <summary>
        /// Missing input (empty name, IP or type, or port 0) returns without adding anything and
        /// without an alert. Allowed hosts are split on ", " exactly: "a, b" gives two hosts, while
        /// "a,b" stays as one. A new array is assigned so the CallingDevices setter raises its
        /// change notification.
        /// </summary>
        private void AddDevice()
        {
            if (string.IsNullOrEmpty(NewDeviceName) || string.IsNullOrEmpty(NewDeviceIP) || NewDevicePort == 0 || string.IsNullOrEmpty(NewDeviceType)) return;

            var devices = CallingDevices?.ToList() ?? new List<CallingDevice>();

            devices.Add(new CallingDevice()
            {
                Name = NewDeviceName,
                IP = NewDeviceIP,
                Port = NewDevicePort,
                Type = NewDeviceType,
                AllowedHosts = string.IsNullOrEmpty(NewDeviceAllowedHosts) ? new string[] { } : NewDeviceAllowedHosts.Split(", ")
            });

            CallingDevices = devices.ToArray();
        }

        /// <summary>
        /// The device is removed first and then loaded into the form. It is back in the list only
        /// when AddDevice runs again; cancelling the form leaves it removed. Joining with ", "
        /// mirrors the split in AddDevice, so the hosts round-trip.
        /// </summary>
        private void EditDevice(string ipAddress)
        {
            CallingDevice? device = CallingDevices.FirstOrDefault(device => device.IP == ipAddress);

            if (device == null) return;

            RemoveDevice(ipAddress);
            ShowDeviceForm = true;

            NewDeviceName = device.Name;
            NewDeviceIP = device.IP;
            NewDevicePort = device.Port;
            NewDeviceType = device.Type;
            NewDeviceAllowedHosts = string.Join(", ", device.AllowedHosts ?? new string[0]);
        }

        /// <summary>
        /// Every device whose IP matches is dropped, not just the first one.
        /// </summary>
        private void RemoveDevice(string ipAddress)
        {
            CallingDevices = CallingDevices.Where(device => device.IP != ipAddress).ToArray();
        }

        /// <summary>
        /// Restores the form defaults, including port 7473; the type stays unchanged because its
        /// setter ignores empty values.
        /// </summary>
        private void ResetDeviceForm()
        {
            NewDeviceName = string.Empty;
            NewDeviceIP = string.Empty;
            NewDevicePort = 7473;
            NewDeviceType = string.Empty;
            NewDeviceAllowedHosts = string.Empty;
        }
    }
}
