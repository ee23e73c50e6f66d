using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using QuabeVel.Models;
using Shared.Core.Models;

namespace Backend.Tests.Service;

/// <summary>
/// The cloud played by a test: queued requests for the service, PMS and calling settings, admin
/// actions, and a record of every request.
/// </summary>
public sealed class CloudPeer : IDisposable
{
    public const string Worried = """{"parentalNagging":{"requestType":"yourMomWasWorried","requestId":"none"}}""";

    public HttpPeer Http { get; } = new();
    public ConcurrentQueue<string> Requests { get; } = new();
    public string PmsSettings { get; set; } = """{"settings":null}""";
    public string CallingSettings { get; set; } = """{"clinicianReplacementList":[]}""";
    public Func<string> AdminActions { get; set; } = () => """{"actions":[]}""";

    public CloudPeer()
    {
        Http.Reply = (url, _) =>
            url.Contains("parental-nagging") ? (200, Requests.TryDequeue(out var request) ? request : Worried)
            : url.Contains("pms-settings") ? (200, PmsSettings)
            : url.Contains("calling-settings") ? (200, CallingSettings)
            : url.Contains("integration-check-in") ? (200, AdminActions())
            : (200, "{}");
    }

    public string Url => Http.Url;

    /// <summary>
    /// The first post to the path whose body holds every one of the texts.
    /// </summary>
    public async Task<string> Posted(string path, params string[] texts) =>
        (await Http.WaitFor(request => request.Url.Contains(path) && texts.All(request.Body.Contains))).Body;

    /// <summary>
    /// A request from Connect with a request id stamped at the given time.
    /// </summary>
    public static string DataRequest(string type, DateTime sent, string site = "Riverside", string extra = "")
    {
        var id = ((long)(sent - DateTime.UnixEpoch).TotalSeconds).ToString("x8") + Guid.NewGuid().ToString("N")[..8];
        return $$$"""
            {"parentalNagging":{"requestType":"yourMomWantsHelpWithTheVCR","requestId":"{{{id}}}"},
             "request":{"request":[{"type":"{{{type}}}","request_id":"{{{id}}}","integration_id":["pms-1"],"ids":[],{{{extra}}}"days":0}],
                        "integrations":[{"_id":"pms-1","name":"{{{site}}}"}]}}
            """;
    }

    public void Dispose() => Http.Dispose();
}

/// <summary>
/// A TCP listener on 127.0.0.1 (a display device or a peer service) keeping each message it gets.
/// </summary>
public sealed class TcpPeer : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public ConcurrentQueue<string> Messages { get; } = new();

    public TcpPeer()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    Messages.Enqueue((await Peers.ReceiveOneAsync(_listener)).Trim());
                }
                catch (Exception)
                {
                    return;
                }
            }
        });
    }

    public Task<string> WaitFor(Func<string, bool> match) =>
        Peers.Eventually(() => Messages.FirstOrDefault(match), () => "No such message arrived. Got: " + string.Join(" | ", Messages));

    public void Dispose() => _listener.Stop();
}

public static class Registration
{
    /// <summary>
    /// Registers a peer with the service as a peer's UDP broadcast would, from a socket on the
    /// peer's port, and gives back that socket for the answer.
    /// </summary>
    public static UdpClient Register(ServiceHost service, int peerPort, Guid peerId, bool primary, string site, string messageType = "ServiceRegistration")
    {
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, peerPort));
        var peer = new MivabexService
        {
            ID = peerId, IP = "127.0.0.1", Port = peerPort, MachineName = "peer", PrimaryService = primary,
            Settings = new QuabeVelSettings { ServiceID = peerId, Port = peerPort, PmsSettings = { Site = site } }
        };
        var message = JsonSerializer.Serialize(new SocketCommand<MivabexService>
        {
            MessageType = messageType, Data = peer, Sender = new() { IP = "127.0.0.1", Port = peerPort }, ResponseRequired = true
        });
        var bytes = Encoding.ASCII.GetBytes(message);
        udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, service.Port));
        return udp;
    }

    public static MivabexService[] ConnectedServices(ServiceHost service) =>
        JsonSerializer.Deserialize<SocketCommand<MivabexService[]>>(service.Send("GetConnectedServices", false))!.Data;

    public static Task<MivabexService[]> WaitForServices(ServiceHost service, int count) =>
        Peers.Eventually(() => ConnectedServices(service) is { } services && services.Length >= count ? services : null, () => "The peer was never registered.");

    public static string PmsResponse(string requestId) => JsonSerializer.Serialize(new SocketCommand<ConnectRequestOffspringIndulgence[]>
    {
        MessageType = "PmsResponse",
        Data = [new() { OffspringIndulgence = new() { RequestId = requestId, RequestType = "whatsaVCRfineIllHelp" }, Request = new { fromPeer = true } }],
        Sender = new() { IP = "127.0.0.1", Port = 1 }
    });
}
