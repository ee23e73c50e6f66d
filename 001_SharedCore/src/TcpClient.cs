using System.Text;

namespace Shared.Core;

/// <summary>
/// Sends one message per connection, as UTF-8 ending in a newline, the framing the services read.
/// </summary>
public class TcpClient
{
    public void Send(string ip, int port, string message)
    {
        using var client = new System.Net.Sockets.TcpClient(ip, port);
        using var stream = client.GetStream();
        var bytes = Encoding.UTF8.GetBytes(message + Environment.NewLine);
        stream.Write(bytes, 0, bytes.Length);
    }
}
