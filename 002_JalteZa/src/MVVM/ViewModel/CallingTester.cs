/*
 * Drives a form that sends a two-line test call by UDP, COM port or direct TCP and reports each
 * send through the alert service. The CallType and MessagingType setters reconfigure each other. A
 * "Device" call forces TCP on port 7473 and locks the type, while a "Service" call refuses TCP.
 * The messaging type then sets the port and decides whether the machine name shows. Every setter
 * that can affect sending reruns CheckCanSend, which keeps CanSend in step with the form.
 */
using JalteZa.Core;
using JalteZa.Contracts;
using JalteZa.Services;
using Shared.Core.Contracts;
using System.Windows.Input;
using JalteZa.Enums;

namespace JalteZa.MVVM.ViewModel
{
    public class CallingTester : Core.ViewModel
    {
        private string _callType = string.Empty;
        private string _messagingType = string.Empty;
        private bool _canEditMessagingType = true;
        /// <summary>
        /// Sent as the third value of a UDP call unless edited.
        /// </summary>
        private string _machineName = "LanvaRia";
        private string _ip = string.Empty;
        private string _lineOne = string.Empty;
        private string _lineTwo = string.Empty;
        /// <summary>
        /// Starts at 0, which CheckCanSend rejects, so nothing can be sent until a type has set a
        /// port.
        /// </summary>
        private int _port;
        private bool _showMachineName;
        private bool _showIP;
        private bool _canSend;

        public string CallType
        {
            get { return _callType; }
            set 
            {
                _callType = value;

                // The messaging type is set first; its setter sees "Device", stores "Tcp", hides
                // the machine name and sets port 1, and the lines below then restore port 7473 and
                // show the IP field.
                if (_callType == "Device")
                {
                    MessagingType = "Tcp";
                    CanEditMessagingType = false;
                    Port = 7473;
                    ShowMachineName = false;
                    ShowIP = true;
                }
                else
                {
                    // A TCP type left by a device call is not one a service call can use.
                    if (MessagingType == "Tcp")
                    {
                        MessagingType = string.Empty;
                    }
                    // Switching from "Device" to "Service", the type setter clears "Tcp", sets
                    // port 1 and hides the machine name, and this line shows it again.
                    CanEditMessagingType = true;
                    ShowMachineName = true;
                    ShowIP = false;
                }

                OnPropertyChanged(nameof(CallType));

                CheckCanSend();
            }
        }

        public string MessagingType
        {
            get { return _messagingType; }
            set 
            {
                // With an empty CallType, "Tcp" is still accepted.
                if(CallType == "Service" && value == "Tcp")
                {
                    _messagingType = String.Empty;
                }
                else
                {
                    _messagingType = value;
                }

                // Only UDP has its own port, 8089; "ComPort", "Tcp" and empty all get port 1, so a
                // device call relies on CallType setting 7473 afterwards.
                if (_messagingType == "Udp")
                {
                    ShowMachineName = true;
                    Port = 8089;
                }
                else
                {
                    ShowMachineName = false;
                    Port = 1;
                }

                OnPropertyChanged(nameof(MessagingType));

                CheckCanSend();
            }
        }

        public bool CanEditMessagingType
        {
            get { return _canEditMessagingType; }
            set
            {
                _canEditMessagingType = value;
                OnPropertyChanged(nameof(CanEditMessagingType));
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

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                OnPropertyChanged(nameof(IP));
            }
        }

        public string LineOne
        {
            get { return _lineOne; }
            set 
            {
                _lineOne = value;
                OnPropertyChanged(nameof(LineOne));
                CheckCanSend();
            }
        }

        public string LineTwo
        {
            get { return _lineTwo; }
            set
            {
                _lineTwo = value;
                OnPropertyChanged(nameof(LineTwo));
                CheckCanSend();
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
                CheckCanSend();
            }
        }

        public bool ShowMachineName
        {
            get { return _showMachineName; }
            set
            {
                _showMachineName = value;
                OnPropertyChanged(nameof(ShowMachineName));
            }
        }

        public bool ShowIP
        {
            get { return _showIP; }
            set
            {
                _showIP = value;
                OnPropertyChanged(nameof(ShowIP));
            }
        }

        public bool CanSend
        {
            get { return _canSend; }
            set
            {
                _canSend = value;
                OnPropertyChanged(nameof(CanSend));
            }
        }

        public ICommand SelectMessagingTypeCommand { get; set; }
        public ICommand SendCommand { get; set; }
        public ICommand CheckCanSendCommand { get; set; }

        public CallingTester(UdpCallService udpCallService, ComPortCallService comPortCallService, ITcpCallService tcpCallService, IAlertService alertService, ICancellationTokenService cancellationTokenService)
        {
            // An empty messaging type matches no branch, so nothing is sent and no alert is shown.
            SendCommand = new RelayCommand(o =>
            {
                if (MessagingType == "Udp")
                {
                    udpCallService.FormatMessage(LineOne, LineTwo, MachineName);
                    udpCallService.SendMessage(Port);
                    alertService.SendMessage("Call has been sent via UDP to the integration service. Please check connected displays.", MessageType.Info, 5000);
                }
                else if (MessagingType == "ComPort")
                {
                    comPortCallService.FormatMessage(LineOne, LineTwo, string.Empty);
                    comPortCallService.SendMessage(Port);
                    alertService.SendMessage("Call has been sent via ComPort to the integration service. Please check connected displays.", MessageType.Info, 5000);
                }
                else if (MessagingType == "Tcp")
                {
                    tcpCallService.FormatMessage(LineOne, LineTwo, true);
                    tcpCallService.SendMessage(IP, Port, cancellationTokenService.Token);
                    alertService.SendMessage($"Call has been sent directly to the device (TCP) at {IP}:{Port}. Please check the display.", MessageType.Info, 5000);
                }
            });

            CheckCanSendCommand = new RelayCommand(o =>
            {
                CheckCanSend();
            });

            // Reapplies the port and machine-name choice for the current type without going
            // through the MessagingType setter; "Tcp" and empty are left as they are.
            SelectMessagingTypeCommand = new RelayCommand(o =>
            {
                if(MessagingType == "Udp")
                {
                    ShowMachineName = true;
                    Port = 8089;
                }

                if (MessagingType == "ComPort")
                {
                    ShowMachineName = false;
                    Port = 0;
                }
            });
        }

        /// <summary>
        /// "Device" with "Tcp", port 7473 and both lines filled gives true, but "Service" with an
        /// empty type gives false; IP is never checked, and its setter does not call this method.
        /// </summary>
        private void CheckCanSend()
        {
            if(string.IsNullOrEmpty(CallType) || (string.IsNullOrEmpty(MessagingType) && CallType == "Service") || Port < 1 || string.IsNullOrEmpty(LineOne) || string.IsNullOrEmpty(LineTwo))
            {
                // CanSend is reassigned on this path only when it is currently true, which avoids
                // a redundant notification; the true path assigns it every time.
                if (CanSend)
                {
                    CanSend = false;
                }
                return;
            }
            CanSend = true;
        }
    }
}
