/*
 * Declares a TCP caller that formats two lines with a beep flag and sends asynchronously to an IP
 * address and port.
 */
using System.Threading;
using System.Threading.Tasks;

namespace JalteZa.Contracts
{
    public interface ITcpCallService
    {
        string MessageToSend { get; }

        void FormatMessage(string lineOne, string lineTwo, bool beep);
        /// <summary>
        /// The token lets a caller cancel a pending send.
        /// </summary>
        Task<bool> SendMessage(string ip, int port, CancellationToken cancellationToken);
    }
}
