/*
 * Tests start the service in a ServiceHost against a fake cloud (CloudPeer) and fake display
 * devices (TcpPeer). They cover polling, patient calls from the cloud, clinician call replacements
 * and the UDP LED-call listener. Each test queues cloud replies before the service starts, because
 * every poll takes the next queued reply. Once the queue is empty, polls get a default reply.
 * Assertions wait for a matching post or device message rather than sleeping for a fixed time.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Shared.Core.Models;

namespace Backend.Tests.Service;

/// <summary>
/// Jobs 2, 6, 7 and 8: polling Connect, patient calls from it, clinician call replacements and the
/// UDP calling listener.
/// </summary>
public class ConnectJobTests
{
    /// <summary>
    /// A free TCP port keeps parallel tests apart, and turning integration on is what makes the
    /// service poll the cloud.
    /// </summary>
    public static QuabeVelSettings Integrating(CloudPeer cloud)
    {
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        settings.IntegrationSettings.Active = true;
        return settings;
    }

    [Fact]
    public async Task PollingSendsAliveCallHomesAndReportsBadAnswersInTheNext()
    {
        using var cloud = new CloudPeer();
        // The first reply carries a "Not authenticated" message, and a later post is expected to
        // report codes 101 and 110. The third carries a replacement update whose data is not JSON,
        // which is expected to come back as code 100 with the parser's error text.
        cloud.Requests.Enqueue("""{"message":"Not authenticated","parentalNagging":{"requestType":"yourMomWantsHelpWithTheVCR","requestId":"00000000"}}""");
        cloud.Requests.Enqueue("{}");
        cloud.Requests.Enqueue("""{"parentalNagging":{"requestType":"clinicianCallReplacementUpdate","requestId":"rep-1"},"request":{"request":[{"data":"not json"}]}}""");
        using var service = new ServiceHost(Integrating(cloud));

        // Errors from one reply only appear in a following post, so the first alive post still has
        // an empty errorLog.
        var first = await cloud.Posted("parental-nagging", "\"request_type\":\"alive\"");
        var later = await cloud.Posted("parental-nagging", "\"code\":101", "\"code\":110");

        Assert.Contains("\"Client\":\"test-client\"", first);
        Assert.Contains("\"errorLog\":[]", first);
        Assert.Contains("\"request_type\":\"alive\"", later);
        await cloud.Posted("parental-nagging", "\"code\":100", "is an invalid JSON literal");
        // The Authorization header of the first request is expected to split into three
        // dot-separated parts, the shape of a JSON Web Token.
        var token = cloud.Http.Received[0].Authorization!.Split('.');
        Assert.Equal(3, token.Length);
    }

    [Fact]
    public async Task PatientCallReachesTheNamedDevicesAndIsAcknowledged()
    {
        using var cloud = new CloudPeer();
        using var lobby = new TcpPeer();
        using var surgery = new TcpPeer();
        var settings = Integrating(cloud);
        // The call names its device in capitals, yet the "Lobby" device must receive it and
        // "Surgery" must not, so device names are expected to match without regard to case.
        settings.CallingSettings.Devices =
        [
            new() { Name = "Lobby", IP = "127.0.0.1", Port = lobby.Port },
            new() { Name = "Surgery", IP = "127.0.0.1", Port = surgery.Port }
        ];
        cloud.Requests.Enqueue("""
            {"parentalNagging":{"requestType":"patientCall","requestId":"call-1"},
             "request":{"request":[{"patientName":"Ann Lee","clinicianName":"Dr Khan","roomName":"3","deviceNames":["LOBBY"]}],"integrations":[{"_id":"pms-1"}]}}
            """);
        using var service = new ServiceHost(settings);

        // The first message the lobby device gets is parsed as JSON to read its display lines.
        var call = JsonSerializer.Deserialize<JsonElement>(await lobby.WaitFor(_ => true));
        var acknowledgement = await cloud.Posted("parental-nagging", "\"requestId\":\"call-1\"");

        Assert.Equal("Ann Lee", call.GetProperty("D300Message").GetProperty("Line1").GetString());
        // Line2 is expected to join the clinician and room with " - ", and Source to be 1.
        Assert.Equal("Dr Khan - 3", call.GetProperty("D300Message").GetProperty("Line2").GetString());
        Assert.Equal(1, call.GetProperty("Source").GetInt32());
        // The acknowledgement goes back through parental-nagging with the call's requestId, the
        // reply request type and the text "Call Completed."
        Assert.Contains("\"requestType\":\"whatsaVCRfineIllHelp\"", acknowledgement);
        Assert.Contains("Call Completed.", acknowledgement);
        Assert.Empty(surgery.Messages);
    }

    /// <summary>
    /// The values are inserted into the XML attributes unescaped, so test text must not hold quotes
    /// or angle brackets; the message is sent as a single ASCII datagram to loopback.
    /// </summary>
    public static void SendLedCall(int port, string machine, string lineOne, string lineTwo)
    {
        using var udp = new UdpClient();
        var bytes = Encoding.ASCII.GetBytes($"""<EMISMsg><Msg><LedNotifyMessage SentFromComputerName="{machine}"><LedMessage LineOneMessage="{lineOne}" LineTwoMessage="{lineTwo}" /></LedNotifyMessage></Msg></EMISMsg>""");
        udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
    }

    /// <summary>
    /// The PMS provider set here is expected to appear in the calling-settings query; the UDP
    /// listening port is picked with the free TCP port helper.
    /// </summary>
    private static QuabeVelSettings Calling(CloudPeer cloud, string messagingType, params CallingDevice[] devices)
    {
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        settings.PmsSettings = new() { Provider = "SystmOne", Site = "Riverside" };
        settings.CallingSettings = new()
        {
            Active = true, MessagingType = messagingType, Port = Peers.FreeTcpPort(), CallNotifyCloud = true, CallReplacement = true, Beep = true, Devices = devices
        };
        return settings;
    }

    [Fact]
    public async Task ReplacementsFetchedAtStartAndUpdatedFromConnectChangeWhatDisplaysShow()
    {
        // The startup replacement list maps the reference "DR KHAN" to a replacement name with a
        // room, so Line2 is expected to read "replacement - room".
        using var cloud = new CloudPeer
        {
            CallingSettings = """{"clinicianReplacementList":[{"id":"r1","reference":"DR KHAN","replacement":"Dr Aisha Khan","room":"Room 3"}]}"""
        };
        using var device = new TcpPeer();
        var settings = Calling(cloud, "Udp", new CallingDevice { Name = "Lobby", IP = "127.0.0.1", Port = device.Port });
        settings.IntegrationSettings.Active = true;
        using var service = new ServiceHost(settings);
        // Datagrams sent before the listener is up would be lost, so the test waits for its log
        // line first.
        await service.WaitForOutput("Listening for UDP connections");
        Assert.Contains("provider=SystmOne", (await cloud.Http.WaitFor(request => request.Url.Contains("calling-settings"))).Url);

        SendLedCall(settings.CallingSettings.Port, "PC", "Ann Lee", "DR KHAN");
        Assert.Contains("\"Line2\":\"Dr Aisha Khan - Room 3\"", await device.WaitFor(_ => true));

        // The update's data is a JSON string reusing id r1 with a new replacement and no room, so
        // the next call's Line2 is expected to be the new name alone.
        cloud.Requests.Enqueue("""
            {"parentalNagging":{"requestType":"clinicianCallReplacementUpdate","requestId":"rep-1"},
             "request":{"request":[{"data":"{\"id\":\"r1\",\"reference\":\"DR KHAN\",\"replacement\":\"Dr A. Khan\"}"}],"integrations":[{"_id":"pms-1"}]}}
            """);
        // Waiting for the acknowledgement ensures the update is applied before the second call
        // goes out.
        await cloud.Posted("parental-nagging", "\"requestId\":\"rep-1\"", "Updated clinician replacement list item");
        SendLedCall(settings.CallingSettings.Port, "PC", "Bo Grant", "DR KHAN");
        // The filter picks the second call, because the first call's message is still in the
        // device's queue.
        Assert.Contains("\"Line2\":\"Dr A. Khan\"", await device.WaitFor(call => call.Contains("Bo Grant")));
    }

    [Fact]
    public async Task LedCallReachesTheCloudAndOnlyTheDevicesAllowedForItsHost()
    {
        using var cloud = new CloudPeer();
        using var allowed = new TcpPeer();
        using var other = new TcpPeer();
        // One device allows the sending host in lower case while the call comes from it in upper
        // case, so host matching is expected to ignore case; the other device allows only a
        // different host.
        var settings = Calling(cloud, "Udp",
            new CallingDevice { Name = "Lobby", IP = "127.0.0.1", Port = allowed.Port, AllowedHosts = ["reception-pc"] },
            new CallingDevice { Name = "Upstairs", IP = "127.0.0.1", Port = other.Port, AllowedHosts = ["OTHER-PC"] });
        using var service = new ServiceHost(settings);
        await service.WaitForOutput("Listening for UDP connections");

        SendLedCall(settings.CallingSettings.Port, "RECEPTION-PC", "Ann Lee", "DR SMITH");

        Assert.Contains("\"Line1\":\"Ann Lee\"", await allowed.WaitFor(_ => true));
        // The cloud post is expected to carry line one as "doctor" and line two as "client".
        Assert.Contains("\"doctor\":\"Ann Lee\",\"client\":\"DR SMITH\"", await cloud.Posted("patient-call"));
        Assert.Empty(other.Messages);
    }
}
