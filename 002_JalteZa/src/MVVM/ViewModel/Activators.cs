/*
 * Collects credentials for one of two PMS providers, authorises them on a background task and
 * reports the result through the alert service. Setting PmsProvider switches which field group is
 * visible. Hiding a group blanks its fields through their own setters, and each field setter
 * reruns CanSubmit, which checks only the fields the current provider needs. SubmitRequest turns
 * the button off and then either builds an EmisAuth from five fields or passes ApiKey alone. On
 * the "SystmOne" path the returned value is stored in DeviceID, which CopyDeviceIDCommand then
 * copies to the clipboard.
 */
using JalteZa.Contracts;
using JalteZa.Core;
using JalteZa.Enums;
using JalteZa.Models;
using JalteZa.Services;
using Shared.Core.Contracts;
using System.Windows;
using System.Windows.Input;

namespace JalteZa.MVVM.ViewModel
{
    public class Activators : Core.ViewModel
    {
        /// <summary>
        /// Only "EmisWeb" and "SystmOne" change which fields show and which service SubmitRequest
        /// calls; any other value shows no group change and sends nothing.
        /// </summary>
        private string _pmsProvider;
        private string _ip;
        private string _db;
        private string _username;
        private string _password;
        private string _supplierId;
        private string _apiKey;
        private string _deviceID;
        private bool _enableSubmit;
        private bool _showEmisFields;
        private bool _showSystmOneFields;
        /// <summary>
        /// Changed to "Sending..." while a request runs and set back to this text at the end of the
        /// task.
        /// </summary>
        private string _buttonText = "Authenticate";
        /// <summary>
        /// Read once in the constructor and passed to every submit task.
        /// </summary>
        private CancellationToken _cancellationToken;
        private IAlertService _alertService;

        public string PmsProvider
        {
            get { return _pmsProvider; }
            set
            {
                if (_pmsProvider != value)
                {
                    // Submit is turned off before the switch so a button enabled for the old
                    // provider does not stay on; only a later field setter whose CanSubmit check
                    // passes turns it back on.
                    EnableSubmit = false;
                    _pmsProvider = value;
                    OnPropertyChanged(nameof(PmsProvider));

                    // The new provider is stored before the groups toggle, so the setters of the
                    // fields cleared below run CanSubmit against the new provider; for example,
                    // switching to "SystmOne" with ApiKey filled and Username "a" clears Username
                    // and turns submit back on at once.
                    if(value == "EmisWeb")
                    {
                        ShowEmisFields = true;
                        ShowSystmOneFields = false;
                    }
                    else if(value == "SystmOne")
                    {
                        ShowEmisFields = false;
                        ShowSystmOneFields = true;
                    }
                }
            }
        }

        public string Ip
        {
            get { return _ip; }
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    OnPropertyChanged(nameof(Ip));

                    // Field setters only ever turn submit on; SubmitRequest runs CanSubmit again
                    // before sending, so a field emptied later is still caught there.
                    if(CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string Db
        {
            get { return _db; }
            set
            {
                if (_db != value)
                {
                    _db = value;
                    OnPropertyChanged(nameof(Db));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    OnPropertyChanged(nameof(Username));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(nameof(Password));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string SupplierId
        {
            get { return _supplierId; }
            set
            {
                if (_supplierId != value)
                {
                    _supplierId = value;
                    OnPropertyChanged(nameof(SupplierId));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string ApiKey
        {
            get { return _apiKey; }
            set
            {
                if (_apiKey != value)
                {
                    _apiKey = value;
                    OnPropertyChanged(nameof(ApiKey));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public string DeviceID
        {
            get { return _deviceID; }
            set
            {
                if (_deviceID != value)
                {
                    _deviceID = value;
                    OnPropertyChanged(nameof(DeviceID));

                    if (CanSubmit())
                    {
                        EnableSubmit = true;
                    }
                }
            }
        }

        public bool EnableSubmit
        {
            get { return _enableSubmit; }
            set
            {
                _enableSubmit = value;
                OnPropertyChanged(nameof(EnableSubmit));
            }
        }

        public bool ShowEmisFields 
        { 
            get { return _showEmisFields; }
            set
            {
                // Hiding the Emis group blanks its five fields through their setters, so each
                // change raises PropertyChanged and reruns CanSubmit; the flag itself is stored
                // only afterwards.
                if (!value)
                {
                    Username = string.Empty;
                    Password = string.Empty;
                    Db = string.Empty;
                    Ip = string.Empty;
                    SupplierId = string.Empty;
                }
                _showEmisFields = value;
                OnPropertyChanged(nameof(ShowEmisFields));
            } 
        }

        public bool ShowSystmOneFields 
        { 
            get { return _showSystmOneFields; }
            set
            {
                // Here the flag is stored before the two fields are cleared; clearing DeviceID
                // drops any device ID returned by an earlier authorisation once the group is
                // hidden.
                _showSystmOneFields = value;
                if (!value)
                {
                    ApiKey = string.Empty;
                    DeviceID = string.Empty;
                }
                OnPropertyChanged(nameof(ShowSystmOneFields));
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public ICommand SubmitCommand { get; }
        public ICommand CopyDeviceIDCommand { get; }

        public Activators(ICancellationTokenService cancellationTokenService, IAlertService alertService)
        {
            _cancellationToken = cancellationTokenService.Token;
            _alertService = alertService;

            // The command parameter is ignored.
            SubmitCommand = new RelayCommand(c => { SubmitRequest(); });
            CopyDeviceIDCommand = new RelayCommand(c => { 
                // DeviceID is empty until a SystmOne authorisation has returned one, and then there
                // is nothing to copy.
                if (string.IsNullOrEmpty(DeviceID)) return;
                Clipboard.SetText(DeviceID);
                alertService.SendMessage("Copied DeviceID to Clipboard.", MessageType.Success, 5000);
            });
        }

        /// <summary>
        /// Validates first and only then starts the task; the task, not this method, restores
        /// EnableSubmit and ButtonText, so both keep their sending state until the service call
        /// returns.
        /// </summary>
        public void SubmitRequest()
        {
            // Submit is turned off even when validation fails below, so after "Missing required
            // fields" the button stays off until a field setter passes CanSubmit.
            EnableSubmit = false;
            if (!CanSubmit())
            {
                _alertService.SendMessage("Missing required fields", MessageType.Info, 5000);
                return;
            }

            ButtonText = "Sending...";

            // The lambda reads PmsProvider and the field properties when the task runs, so any
            // edit made between Start and that moment is what gets sent.
            var task = new Task(() =>
            {
                if (PmsProvider == "EmisWeb")
                {
                    IActivatorService service = new EmisActivatorService();

                    // Any non-empty string from Authorise counts as success; the value itself is
                    // not kept.
                    if (!string.IsNullOrEmpty(service.Authorise(new EmisAuth(Ip, Db, Username, Password, SupplierId))))
                    {
                        _alertService.SendMessage("Authenticated connection to Emis.", MessageType.Success, 5000);
                    }
                    else
                    {
                        _alertService.SendMessage("Authentication failed.", MessageType.Error, 5000);
                    }
                }
                else if (PmsProvider == "SystmOne")
                {
                    IActivatorService service = new SystmOneActivatorService();
                    // DeviceID takes the raw result, so a failed attempt replaces an earlier
                    // device ID with the empty result; the setter also reruns CanSubmit.
                    DeviceID = service.Authorise(ApiKey);

                    if (string.IsNullOrEmpty(DeviceID))
                    {
                        _alertService.SendMessage("Authentication failed.", MessageType.Error, 5000);
                    }
                    else
                    {
                        _alertService.SendMessage("Authentication succeeded, device ID acquired.", MessageType.Success, 5000);
                    }
                }

                // Reached for either provider and for any other value; an exception from Authorise
                // skips these two lines, leaving submit off and the button reading "Sending...".
                EnableSubmit = true;
                ButtonText = "Authenticate";

            }, _cancellationToken);

            task.Start();
        }

        /// <summary>
        /// EmisWeb needs Ip, Db, Username, Password and SupplierId, SystmOne needs only ApiKey, and
        /// any other provider, null included, passes with nothing checked.
        /// </summary>
        private bool CanSubmit()
        {
            if(PmsProvider == "EmisWeb")
            {
                if(string.IsNullOrEmpty(Ip) || string.IsNullOrEmpty(Db) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(SupplierId))
                {
                    return false;
                }
            }

            if(PmsProvider == "SystmOne")
            {
                if(string.IsNullOrEmpty(ApiKey))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
