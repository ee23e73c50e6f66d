/*
 * Sends one patient call to many display devices over TCP at once and reports the result through
 * the error emitter. Start builds a single JSON payload, then runs one task per device that has an
 * IP, and each task connects, writes and closes. A failing device is logged and emitted without
 * stopping the others, and a shared flag keeps the error from being resolved once all tasks end.
 */
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Models;
using Microsoft.Extensions.Logging;
using Shared.Core.Models;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace QuabeVel.Calling
{
    public class PlayerNotifier
    {
        protected readonly ILogger Logger;
        protected readonly IErrorEmitter ErrorEmitter;
        protected readonly CancellationToken CancellationToken;

        public PlayerNotifier(ILogger logger, IErrorEmitter errorEmitter, CancellationToken cancellationToken)
        {
            Logger = logger;
            ErrorEmitter = errorEmitter;
            CancellationToken = cancellationToken;
        }

        public async Task Start(string lineOne, string lineTwo, bool beep, CallingDevice[] devices, ECallSource source = ECallSource.Pms)
        {
            // All devices get this same object, with one CallID and a UTC CallTime in round-trip
            // ISO 8601 form.
            var callObject = new PlayerCall
            {
                CallBeep = beep,
                PluginID = string.Empty,
                CallID = Guid.NewGuid().ToString(),
                CallLines = new CallLines
                {
                    LineOne = lineOne,
                    LineTwo = lineTwo
                },
                CallTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                Source = source
            };

            var tasks = new List<Task>();
            var failed = false;

            // Send call notification to all devices
            // If any devices are not available, the call will not be logged as "Okay", but it will still ring the other devices locally
            // Logs should be inspected to determine where issues are occurring
            foreach (var device in devices)
            {
                // Devices with a null or empty IP are skipped: they get no task and do not count
                // as failed.
                if (!string.IsNullOrEmpty(device.IP))
                {
                    var task = Task.Run(async() =>
                    {
                        using var client = new TcpClient();
                        try
                        {
                            // IPAddress.Parse throws on a host name or any other non-literal
                            // address, and that counts as a failed device.
                            await client.ConnectAsync(IPAddress.Parse(device.IP), device.Port, CancellationToken);

                            using (var stream = client.GetStream())
                            {
                                var data = System.Text.Encoding.ASCII.GetBytes(JsonSerializer.Serialize(callObject));
                                await stream.WriteAsync(data, 0, data.Length, CancellationToken);
                            }

                            Logger.LogDebug($"Successfully sent call to {device.IP}: {device.Port}");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex.Message + "Exception: " + ex);
                            // This is only ever set to true, so one failed device keeps the error
                            // open.
                            failed = true;
                            ErrorEmitter.Emit(ex, EErrorCodes.PlayerCallFailed);
                        }
                    }, CancellationToken);
                
                    tasks.Add(task);
                }
            }

            // With no addressable devices nothing is awaited, so an earlier PlayerCallFailed stays
            // as it was.
            if (tasks.Count > 0)
            {
                try
                {
                    // For example, three devices with one lacking an IP make two tasks; if one
                    // connection is refused, failed is set and Resolve is skipped.
                    await Task.WhenAll(tasks);
                    // The failure is cleared only when every device took the call.
                    if (!failed)
                    {
                        ErrorEmitter.Resolve(EErrorCodes.PlayerCallFailed);
                    }
                }
                catch (Exception ex)
                {
                    // This is reached when a task was cancelled by the token before it ran.
                    Logger.LogWarning("One or more devices nofications failed: " + ex.Message);
                }
            }
        }
    }
}
