/*
 * Declares a caller that formats two lines and a machine identifier, exposes MessageToSend and
 * sends to a port.
 */
namespace JalteZa.Contracts
{
    public interface ICallService
    {
        string MessageToSend { get; }

        void FormatMessage(string lineOne, string lineTwo, string machineIdentifier);

        bool SendMessage(int port);
    }
}
