/*
 * HttpPeer takes its port from FreeTcpPort, records every request on a background loop and answers
 * with its Reply function; WaitFor polls that record through Eventually. Received is shared
 * between the loop and the test, so both sides lock on it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Backend.Tests;

/// <summary>
/// The outside world played by the tests, on 127.0.0.1 only.
/// </summary>
public static class Peers
{
    public static int FreeTcpPort()
    {
        // Port 0 asks the system for an unused port; the listener is stopped so the caller can
        // bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string TempFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Reads what one TCP connection sends, until the sender closes.
    /// </summary>
    public static async Task<string> ReceiveOneAsync(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        // Returns only when the sender closes its side; only one connection is read, and it is
        // decoded as ASCII.
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// Polls until the probe finds something, failing with the text the test gives after the time.
    /// </summary>
    public static async Task<T> Eventually<T>(Func<T?> probe, Func<string> failure, int seconds = 20)
    {
        // The probe runs before the deadline is checked, so seconds = 0 still probes once; the
        // default of 20 with 100 ms pauses gives about 200 probes. failure is called only on
        // timeout.
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var found = probe();
            if (found is not null) return found;
            if (DateTime.UtcNow > until) throw new TimeoutException(failure());
            await Task.Delay(100);
        }
    }
}

/// <summary>
/// An HTTP listener that answers each request with the reply the test chose and keeps what it got.
/// </summary>
public sealed class HttpPeer : IDisposable
{
    private readonly HttpListener _listener = new();

    public string Url { get; }

    public List<(string Method, string Url, string? Authorization, string Body)> Received { get; } = new();

    public Func<string, string, (int Status, string Body)> Reply { get; set; } = (_, _) => (200, "{}");

    public HttpPeer()
    {
        var port = Peers.FreeTcpPort();
        Url = $"http://127.0.0.1:{port}";
        // HttpListener needs each prefix to end with a slash.
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public async Task<(string Method, string Url, string? Authorization, string Body)> WaitFor(Func<(string Method, string Url, string? Authorization, string Body), bool> match) =>
        (await Peers.Eventually(() =>
        {
            // The match is wrapped in a one-element array because T? on a value tuple is not
            // nullable, and Eventually needs null to mean not yet.
            lock (Received) return Received.Where(match).Take(1).ToArray() is { Length: 1 } found ? found : null;
        }, () => "No such request arrived."))[0];

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Dispose closes the listener, which makes this wait throw; returning ends the
                // loop.
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            var url = context.Request.Url!.PathAndQuery;
            lock (Received)
            {
                // Recorded before the reply is written, so once the client has its answer the
                // request is already in Received.
                Received.Add((context.Request.HttpMethod, url, context.Request.Headers["Authorization"], body));
            }
            var (status, reply) = Reply(url, body);
            context.Response.StatusCode = status;
            var bytes = Encoding.Latin1.GetBytes(reply);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
