using QuabeVel.Enums;
using QuabeVel.Errors;
using Microsoft.Extensions.Logging;
using Shared.Core.Models;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace QuabeVel.Calling
{
    /// <summary>
    /// Start is synchronous: it blocks the calling thread until cancellation and only then returns
    /// a completed task.
    /// </summary>
    public class UdpListener : ICallNotifier
    {
        private ILogger _logger;
        private QuabeVelSettings _settings;
        private CallReplacementService _callReplacementService;
        private IErrorEmitter _errorEmitter;
        private CancellationToken _cancellationToken;
        private PlayerNotifier _playerNotifier;
        private CloudNotifier _cloudNotifier;

        public UdpListener(ILogger logger, QuabeVelSettings settings, CallReplacementService callReplacementService, IErrorEmitter errorEmitter, PlayerNotifier playerNotifier, CloudNotifier cloudNotifier, CancellationToken cancellationToken)
        {
            _logger = logger;
            _settings = settings;
            _callReplacementService = callReplacementService;
            _errorEmitter = errorEmitter;
            _playerNotifier = playerNotifier;
            _cloudNotifier = cloudNotifier;
            _cancellationToken = cancellationToken;
        }

        public Task Start()
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Write this initialization in to the loop, so that if the socket dies it can
                    // be re-initialized.
                    using UdpClient udpClient = new UdpClient();

                    // ReuseAddress lets the port be bound again straight after the previous socket
                    // is disposed.
                    udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, _settings.CallingSettings.Port));

                    var receiveResult = udpClient.ReceiveAsync(_cancellationToken);

                    // Result blocks until a datagram arrives. A cancelled wait surfaces as an
                    // exception and is caught by the filtered handler below.
                    var message = Encoding.ASCII.GetString(receiveResult.Result.Buffer);

                    HandleReceivedData(message);
                }
                catch (Exception) when (_cancellationToken.IsCancellationRequested)
                {
                    // Safe to ignore. Cancel signal sent by program.
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Unknown exception thrown by calling UDP listener. Exception: {ex}");
                    _errorEmitter.Emit(ex, EErrorCodes.UdpServerUnknownException);
                    // The socket is made anew after a pause, as a ComPort listener that fails retries.
                    _cancellationToken.WaitHandle.WaitOne(5000);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any failure here, including ones after parsing, is reported as XmlParseFailed.
        /// </summary>
        private void HandleReceivedData(string message)
        {
            try
            {
                var xmlDoc = new XmlDocument();

                StringBuilder xmlMessage = new StringBuilder(message);
                // Removing the CDATA markers makes the wrapped text parse as markup, so the
                // attributes inside it can be selected.
                xmlMessage.Replace("<![CDATA[", "");
                xmlMessage.Replace("]]>", "");

                xmlDoc.LoadXml(xmlMessage.ToString());

                XmlNode? computerNameNode = xmlDoc.SelectSingleNode("/EMISMsg/Msg/LedNotifyMessage");
                XmlNode? callNode = xmlDoc.SelectSingleNode("/EMISMsg/Msg/LedNotifyMessage/LedMessage");

                // Missing nodes or attributes become empty strings, so the call still goes out
                // with blank lines.
                string machineName = (computerNameNode?.Attributes?.GetNamedItem("SentFromComputerName")?.Value ?? string.Empty).Trim();
                string line_one = (callNode?.Attributes?.GetNamedItem("LineOneMessage")?.Value ?? string.Empty).Trim();
                string line_two = (callNode?.Attributes?.GetNamedItem("LineTwoMessage")?.Value ?? string.Empty).Trim();

                _logger.LogInformation($"Received call to UDP listener from {machineName}.");
                _logger.LogDebug($"Caller: {machineName} :: Call lines: {line_one} :: {line_two}");

                // Sent call to cloud first, to avoid possibility of player notifier tasks interfering with it in the event of non-fatal but blocking errors (such as bad device response).
                if (_settings.CallingSettings.CallNotifyCloud)
                {
                    _logger.LogInformation("Notifying Mivabex customer instance of call.");
                    // Not awaited, so the devices are notified without waiting for the cloud. The
                    // continuation runs only when the task faults.
                    _cloudNotifier.Start(line_one, line_two).ContinueWith(failed =>
                    {
                        _logger.LogError($"Failed to notify the cloud of the call. Exception: {failed.Exception}");
                        _errorEmitter.Emit(failed.Exception!.InnerException!, EErrorCodes.ConnectCloudUnavailable);
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }

                // Send call notification to all registered devices on this network, but only if there are devices
                // in the settings to notify. No reason to waste time and resources reading, formatting, etc when there
                // aren't any devices set up.
                if (_settings.CallingSettings.Devices?.Length == 0)
                {
                    return;
                }

                // A device with null or empty AllowedHosts takes calls from any host. Host
                // matching ignores case.
                var devices = _settings.CallingSettings.Devices?
                    .Where
                        (device =>
                            device.AllowedHosts == null
                            || device.AllowedHosts.Length == 0
                            || device.AllowedHosts.Contains(machineName, StringComparer.InvariantCultureIgnoreCase))
                    .ToArray();

                // Remove any devices from the call list that aren't configured to accept calls from this host.
                if (devices?.Length > 0)
                {
                    _logger.LogInformation("Notifying Mivabex display devices on the network.");

                    if (_settings.CallingSettings.CallReplacement)
                    {
                        // Replacement happens after the cloud was sent the original second line,
                        // so only the devices get the replaced text.
                        line_two = _callReplacementService.GetClinicianReplacementCallLine(line_two);
                    }

                    // Not awaited; device errors are logged and emitted inside PlayerNotifier.
                    _playerNotifier.Start(line_one, line_two, _settings.CallingSettings.Beep, devices);
                    
                    return;
                }
                else
                {
                    _logger.LogInformation($"No devices found containing {machineName} in host whitelist.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message + "Exception: " + ex);
                _errorEmitter.Emit(ex, EErrorCodes.XmlParseFailed);
            }
        }
    }
}
