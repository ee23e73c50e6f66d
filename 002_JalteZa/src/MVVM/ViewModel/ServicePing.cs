/*
 * Backs a form that sends a ping request to a service over TcpClientService and reports the
 * outcome. Changing IP, Port or MessagingType recomputes CanSend through CheckCanSend.
 * SendPingCommand serializes a "PingRequest" SocketCommand. It sends it to the client's default
 * target when IP is empty, or to IP:Port otherwise. A non-empty reply sets Success, the result
 * text and a success alert. Any exception, or an empty reply, sets Fail and an error alert
 * instead. Attempt stays true for the duration of each send.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using JalteZa.Contracts;
using JalteZa.Core;
using JalteZa.Enums;
using JalteZa.MVVM.View;
using JalteZa.Services;
using Shared.Core.Contracts;
using Shared.Core.Models;

namespace JalteZa.MVVM.ViewModel
{
    public class ServicePing : Core.ViewModel
    {
        private bool _attempt = false;
        private string _messagingType = "Tcp";
        private string _ip = string.Empty;
        /// <summary>
        /// Default port 7470, the same value Settings falls back to when no settings exist.
        /// </summary>
        private int _port = 7470;
        /// <summary>
        /// Starts true because an empty IP passes CheckCanSend.
        /// </summary>
        private bool _canSend = true;
        private string _pingResultMessage = string.Empty;
        private bool _success = false;
        private bool _fail = false;
        private TcpClientService _tcpClient;
        private IAlertService _alertService;
        private CancellationToken _stoppingToken;

        public string MessagingType
        {
            get { return _messagingType; }
            set
            {
                _messagingType = value;
                CanSend = CheckCanSend();
                OnPropertyChanged(nameof(MessagingType));
            }
        }

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                CanSend = CheckCanSend();
                OnPropertyChanged(nameof(IP)); 
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                CanSend = CheckCanSend();
                OnPropertyChanged(nameof(Port)); 
            }
        }

        public bool CanSend
        {
            get { return _canSend; }
            set { 
                _canSend = value; 
                OnPropertyChanged(nameof(CanSend)); 
            }
        }

        public bool Attempt
        {
            get { return _attempt; }
            set
            {
                _attempt = value;
                OnPropertyChanged(nameof(Attempt));
            }
        }

        public string PingResultMessage
        {
            get { return _pingResultMessage; }
            set
            {
                _pingResultMessage = value;
                OnPropertyChanged(nameof(PingResultMessage));
            }
        }

        public bool Success
        {
            get { return _success; }
            set
            {
                _success = value;
                OnPropertyChanged(nameof(Success));
            }
        }

        public bool Fail
        {
            get { return _fail; }
            set
            {
                _fail = value;
                OnPropertyChanged(nameof(Fail));
            }
        }

        public ICommand SendPingCommand { get; set; }

        public ServicePing(TcpClientService tcpClient, 
            IAlertService alertService,
            ICancellationTokenService cancellationTokenService)
        {
            _tcpClient = tcpClient;
            _alertService = alertService;
            _stoppingToken = cancellationTokenService.Token;

            SendPingCommand = new RelayCommand((o) => SendPing());
        }

        private bool CheckCanSend()
        {
            if (string.IsNullOrEmpty(IP) || IPAddress.TryParse(IP, out _))
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(MessagingType) && Port > 0)
            {
                return true;
            }

            return false;
        }

        private async Task SendPing()
        {
            // The token is passed only to Task.Run, so it can stop the work from starting but does
            // not interrupt a send already under way.
            await Task.Run(async () =>
            {
                // The previous result is cleared before a new attempt, so stale text is not shown
                // while waiting.
                PingResultMessage = string.Empty;
                // Attempt is true while the ping is under way.
                Attempt = true;

                // The request carries Data = true and a sender of IPAddress.Any on port 7471; the
                // reply is expected as a SocketCommand with string Data.
                SocketCommand<bool> command = new SocketCommand<bool>
                {
                    MessageType = "PingRequest",
                    Data = true,
                    Sender = new SocketCommandSender { IP = IPAddress.Any.ToString(), Port = 7471 }
                };

                string response;

                try
                {
                    response = string.Empty;

                    // An empty IP uses the overload without an endpoint, so the target then comes
                    // from TcpClientService itself rather than from Port.
                    if (string.IsNullOrEmpty(IP))
                    {
                        response = await _tcpClient.SendReceiveAsync(JsonSerializer.Serialize(command));
                    }
                    else response = await _tcpClient.SendReceiveAsync(new IPEndPoint(IPAddress.Parse(IP), Port), JsonSerializer.Serialize(command));

                    // An empty reply is turned into an exception so it takes the same failure path
                    // as a network or parsing error.
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Any exception from deserializing the reply or reading its Data also ends
                        // in the catch below.
                        SocketCommand<string>? responseCommand = JsonSerializer.Deserialize<SocketCommand<string>>(response);
                        PingResultMessage = $"Ping successful. {responseCommand.Data} at {DateTime.Now}";

                        Success = true;
                        Fail = false;

                        _alertService.SendMessage("Ping successful.", MessageType.Success, 5000);
                    }
                    else throw new Exception("Ping failed: reason unknown.");
                }
                catch (Exception ex)
                {
                    // Success and Fail are always set as a pair; both are false only before the
                    // first ping completes.
                    Success = false;
                    Fail = true;
                    PingResultMessage = $"Failed to ping service. Exception: {ex.Message}.";

                    _alertService.SendMessage("Ping failed.", MessageType.Error, 5000);
                }
                finally
                {
                    // This runs on both paths, so Attempt never stays true after a send finishes
                    // or fails.
                    Attempt = false;
                }
            }, _stoppingToken);
        }
    }
}
