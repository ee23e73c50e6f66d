using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;

namespace Shared.Core;

/// <summary>
/// One message per pipe connection. Senders queue their messages and go on, so a missing listener
/// never holds up the sender.
/// </summary>
public static class NamedPipe
{
    private static readonly BlockingCollection<(string PipeName, string Message, int Timeout)> Outbox = new();

    public static event EventHandler<string>? MessageReceived;

    static NamedPipe()
    {
        new Thread(Deliver) { IsBackground = true, Name = "NamedPipe" }.Start();
    }

    public static void SendMessage(string pipeName, string message, int timeoutMilliseconds)
    {
        Outbox.Add((pipeName, message, timeoutMilliseconds));
    }

    /// <summary>
    /// Serves the pipe for good, raising MessageReceived with each message.
    /// </summary>
    public static void Listen(string pipeName)
    {
        while (true)
        {
            using var server = new NamedPipeServerStream(pipeName, PipeDirection.In);
            server.WaitForConnection();
            using var reader = new StreamReader(server, Encoding.UTF8);
            MessageReceived?.Invoke(null, reader.ReadToEnd());
        }
    }

    private static void Deliver()
    {
        foreach (var (pipeName, message, timeout) in Outbox.GetConsumingEnumerable())
        {
            try
            {
                using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
                client.Connect(timeout);
                var bytes = Encoding.UTF8.GetBytes(message);
                client.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // No listener: what queued up while waiting for it is dropped too.
                while (Outbox.TryTake(out _)) { }
            }
        }
    }
}
