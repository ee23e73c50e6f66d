using Shared.Core.Contracts;
using Shared.Core.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'TcpClient' is unsupported on: 'ios', 'maccatalyst', 'tvos'
namespace JalteZa.Services
{
    /// <summary>
    /// Sends newline-terminated ASCII text over short-lived TCP connections, one connection per
    /// call.
    /// </summary>
    public class TcpClientService
    {
        private readonly CancellationToken _stoppingToken;

        private readonly int _servicePort;
        private readonly int _receivingBufferSize = 1024;
        private readonly int _receivingTimoutInterval = 5000;

        private readonly IPEndPoint _localEndPoint;

        public SocketCommandSender CommandSender {get; init;}

        /// <summary>
        /// Generic TCP Client suitable for lo-bw comms such as Mivabex interprocess communication and service-specific comms.
        /// Send methods without a supplied Endpoint will send to LocalHost on servicePort.
        /// The CommandSender uses servicePort + 1.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="cancellationTokenService"></param>
        public TcpClientService(QuabeVelSettings settings, ICancellationTokenService cancellationTokenService)
        {
            _servicePort = settings.Port;
            _stoppingToken = cancellationTokenService.Token;

            _localEndPoint = new IPEndPoint(IPAddress.Any, (_servicePort + 1));
            CommandSender = new SocketCommandSender() { IP = _localEndPoint.Address.ToString(), Port = _localEndPoint.Port };
        }

        // non-async methods for non-async applications - e.g. services that don't use event Handlers e.g. PMS Adapter Services

        /// <summary>
        /// Use when contact is made from a service and it is not expected a reply
        /// </summary>
        /// <param name="message"></param>
        public void SendSync(string message)
        {
            try
            {
                // Sync sends always target loopback on the service port; connection failures are
                // swallowed.
                using var client = new TcpClient(IPAddress.Loopback.ToString(), _servicePort);
                using var stream = client.GetStream();
                WriteToStream(stream, message);
            }
            catch { /*ignored*/ }
        }

        /// <summary>
        /// Use when a client makes contact and expects a response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string SendReceiveSync(string message)
        {
            try
            {
                using var client = new TcpClient(IPAddress.Loopback.ToString(), _servicePort);
                using var stream = client.GetStream();
                WriteToStream(stream, message);
                // An empty string means either no reply or a failure; callers cannot tell the two
                // apart.
                return ReadFromStream(stream);
            }
            catch { return string.Empty; }
        }

        private void WriteToStream(NetworkStream stream, string data)
        {
            // A newline is appended to every message, so the receiver can treat it as a line
            // terminator.
            byte[] messageBytes = Encoding.UTF8.GetBytes(data + Environment.NewLine);

            stream.Write(messageBytes, 0, messageBytes.Length);
        }

        private string ReadFromStream(NetworkStream stream)
        {
            bool transmissionComplete = false;
            string responseData = string.Empty;
            // Keeps the bytes of a character split between two reads until the rest arrives.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            // Each Read blocks at most 5000 ms; the timeout exception ends the loop with whatever
            // was read so far.
            stream.Socket.ReceiveTimeout = _receivingTimoutInterval;

            do
            {
                // A new zeroed buffer each pass lets the NUL stripping below drop the unused tail
                // of a short read.
                byte[] bytes = new byte[_receivingBufferSize];
                try
                {
                    int read = stream.Read(bytes, 0, _receivingBufferSize);
                    char[] chars = new char[Encoding.UTF8.GetMaxCharCount(_receivingBufferSize)];
                    // Stripping NULs also removes any real NUL bytes in the reply.
                    string data = new string(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0)).Replace("\0", "");

                    // A read that yields no text, as when the peer closes the connection, ends the
                    // loop.
                    if (string.IsNullOrEmpty(data)) transmissionComplete = true;
                                            
                    responseData += data;
                }
                catch(Exception) 
                { 
                    transmissionComplete = true;
                }

            } while (!transmissionComplete);

            return responseData;
        }

        // async methods for async applications

        /// <summary>
        /// Use when contact is made from a returned message interaction and it is not expected a reply
        /// </summary>
        /// <param name="message"></param>
        public async Task SendAsync(string message)
        {
            await SendAsync(new IPEndPoint(IPAddress.Loopback, _servicePort), message);
        }

        /// <summary>
        /// Use when a client makes contact from a returned message interaction and expects a response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<string> SendReceiveAsync(string message)
        {
            return await SendReceiveAsync(new IPEndPoint(IPAddress.Loopback, _servicePort), message);
        }

        /// <summary>
        /// Use when contact is made from a message received in the parent TCP Server event and it is not expected a reply
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="message"></param>
        public async Task SendAsync(IPEndPoint endPoint, string message)
        {
            // Exceptions here, including cancellation through the stopping token, propagate to the
            // caller, unlike the sync versions.
            await Task.Run(async () =>
            {
                using var client = new TcpClient();
                await client.ConnectAsync(endPoint, _stoppingToken);

                using var stream = client.GetStream();
                WriteToStream(stream, message);
            }, _stoppingToken);
        }

        /// <summary>
        /// Use when a client makes contact from a message received in the parent TCP Server event and expects a response
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<string> SendReceiveAsync(IPEndPoint endPoint, string message)
        {
            // Stays empty if the work is cancelled before ReadFromStream assigns it.
            string data = string.Empty;
            await Task.Run(async () =>
            {
                using var client = new TcpClient();
                await client.ConnectAsync(endPoint, _stoppingToken);

                using var stream = client.GetStream();
                WriteToStream(stream, message);

                data = ReadFromStream(stream);
            }, _stoppingToken);

            return data;
        }
    }
}
#pragma warning restore CA1416 // Validate platform compatibility
