/*
 * Builds a JSON call message and sends it once over a new TCP connection. FormatMessage must run
 * first, because it stores the serialized text in MessageToSend, which SendMessage reads. Until
 * then, SendMessage returns false without connecting. A bad address, a refused connection or a
 * cancelled token all end in false, not an exception.
 */
#nullable enable

using JalteZa.Contracts;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalteZa.Services
{
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'TcpClient' is unsupported on: 'ios', 'maccatalyst', 'tvos'
    public sealed class TcpCallService : ITcpCallService
    {
        public string MessageToSend { get; private set; } = default!;

        // INTERFACE COMMANDS

        public void FormatMessage(string lineOne, string lineTwo, bool beep)
        {
            string messageId = Guid.NewGuid().ToString();
            string machineIdentifier = string.Empty;
            string beepString = beep.ToString();

            var formatMessage = new { LineOne = lineOne, LineTwo = lineTwo };

            // MachineIdentifier is always empty and TimeStamp is always the text of
            // DateTime.MinValue. Beep is sent as the string "True" or "False", not as a JSON
            // boolean.
            MessageToSend = JsonSerializer.Serialize(new { MessageId = messageId, MachineIdentifier = machineIdentifier, Beep = beepString, Message = formatMessage, TimeStamp = DateTime.MinValue.ToString() });
        }

        public async Task<bool> SendMessage(string ip, int port, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(MessageToSend)) return false;

            try
            {
                using var client = new TcpClient();
                // With ASCII encoding, any non-ASCII character in either line goes out as '?'.
                var data = System.Text.Encoding.ASCII.GetBytes(MessageToSend);
                var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                
                await client.ConnectAsync(endPoint, cancellationToken);
                using var tStream = client.GetStream();
                tStream.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
#pragma warning restore CA1416 // Validate platform compatibility
}
