namespace PmsAdapters.SystmOne
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Sends one request per new TCP connection and reads until the reply parses as XML. The socket
    /// is closed after each call.
    /// </summary>
    public class SystmOneSocketConnector
    {
        private readonly string _hostName;

        private readonly int _port;
       
        private readonly CancellationToken _cancellationToken;

        public SystmOneSocketConnector(string hostName, int port, CancellationToken cancellationToken)
        {
            _hostName = hostName;
            _port = port;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Blocks the calling thread. Cancellation is checked only between reads, so it cannot
        /// interrupt a Receive already waiting. A cancelled call returns an empty string instead of
        /// throwing.
        /// </summary>
        public string SystmOneSendReceive(string requestXml)
        {
            var responseData = string.Empty;

            // UTF-8 encode the xml string, as its declaration says, then get its byte array
            var sendBytes = Encoding.UTF8.GetBytes(requestXml);
            // Keeps the bytes of a character split between two reads until the rest arrives.
            var decoder = Encoding.UTF8.GetDecoder();

            // All the socket code has to go in the using statement, so it closes the socket properly.
            using (var sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Connect to a remote device.
                sender.Connect(_hostName, _port);

                // Set receive timeout to 120 seconds.
                sender.ReceiveTimeout = 120000;

                // Each read takes at most one buffer's worth. A response larger than that arrives
                // in pieces, which the loop below joins.
                var readBytes = new byte[sender.ReceiveBufferSize];

                // Send the encoded bytes to the server.
                sender.Send(sendBytes);

                // Wait for the server to respond
                var read = sender.Receive(readBytes);
                if (read < 1)
                {
                    // A first read of zero bytes means the peer closed before replying, or sent
                    // nothing.
                    throw new Exception("SystmOne returned an empty response.");
                }

                // Got some data, so decode it and append it to the response.
                responseData += Decode(decoder, readBytes, read);

                // Loop until the response is valid xml.
                var loopCount = 50;

                // At most 50 further reads are made. If the reply still does not parse after
                // those, the partial text is returned as it is, and the caller must cope with XML
                // that is not well formed.
                while (!ValidateXmlOutput(responseData) && loopCount > 0 && !_cancellationToken.IsCancellationRequested)
                {
                    readBytes = new byte[sender.ReceiveBufferSize];

                    read = sender.Receive(readBytes);

                    // Only the bytes read are decoded. Any NUL byte the server sent is removed.
                    responseData += Decode(decoder, readBytes, read);

                    loopCount--;
                }

                if (_cancellationToken.IsCancellationRequested)
                {
                    return string.Empty;
                }
            }

            return responseData;
        }

        private static string Decode(Decoder decoder, byte[] bytes, int count)
        {
            var chars = new char[Encoding.UTF8.GetMaxCharCount(count)];
            return new string(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0)).Replace("\0", string.Empty);
        }

        /// <summary>
        /// This only checks that the text is well formed, not its schema. It is used as the
        /// end-of-message test because the reply has no length prefix.
        /// </summary>
        private bool ValidateXmlOutput(string xml)
        {
            try
            {
                new XmlDocument().LoadXml(xml);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
