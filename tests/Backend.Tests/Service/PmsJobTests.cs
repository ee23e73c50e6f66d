using System.Text.Json;
using Backend.Tests.Pms;
using Shared.Core.Models;

namespace Backend.Tests.Service;

/// <summary>
/// Jobs 3, 4 and 5, through SystmOne's fixed local socket (127.0.0.1:40700): one test at a time.
/// </summary>
public class PmsJobTests
{
    /// <summary>
    /// The DEVICEID placeholder is replaced per test: left empty, the activation carries the device
    /// id the SystmOnePeer answered with; set to "dev-1", the session already has one.
    /// </summary>
    private const string PmsSettings = """{"settings":{"_id":"pms-1","type":"SystmOne","apikey":"key","deviceid":"DEVICEID","filterOutVirtualAppointments":false}}""";

    /// <summary>
    /// Starts from the integrating settings of ConnectJobTests, turns on admin contact and an
    /// active PMS for site Riverside, and passes blockRequests through to
    /// PmsSettings.BlockRequests.
    /// </summary>
    private static QuabeVelSettings Settings(CloudPeer cloud, bool blockRequests = false)
    {
        var settings = ConnectJobTests.Integrating(cloud);
        settings.ContactAdmin = true;
        settings.PmsSettings = new() { Active = true, Provider = "SystmOne", Site = "Riverside", BlockRequests = blockRequests };
        return settings;
    }

    [Fact]
    public async Task SessionFetchesItsSettingsAndActivatesWithTheDeviceIdSystmOneGives()
    {
        using var systmOne = new SystmOnePeer(SystmOneTests.Answer, 40700);
        using var cloud = new CloudPeer { PmsSettings = PmsSettings.Replace("DEVICEID", "") };
        using var service = new ServiceHost(Settings(cloud));

        var asked = await cloud.Posted("pms-settings");
        // The activation is told apart from other parental-nagging posts by its requestType.
        var activation = await cloud.Posted("parental-nagging", "\"requestType\":\"activate\"");

        Assert.Contains("\"provider\":\"SystmOne\",\"site\":\"Riverside\"", asked);
        Assert.Contains("\"deviceid\":\"dev-1\"", activation);
        // The first call the session makes to the SystmOnePeer is GetFunctions.
        Assert.Equal("GetFunctions", systmOne.Requests[0].DocumentElement!["Function"]!.InnerText);
    }

    [Fact]
    public async Task DataRequestsAreAnsweredThroughTheWorkerAndTooOldFetchesAreRefused()
    {
        using var systmOne = new SystmOnePeer(SystmOneTests.Answer, 40700);
        using var cloud = new CloudPeer { PmsSettings = PmsSettings.Replace("DEVICEID", "dev-1") };
        using var service = new ServiceHost(Settings(cloud));
        await service.WaitForOutput("connection with SystmOne established");

        // Two requests are queued on the cloud: a fresh doctors fetch, and a getpatients fetch
        // sent two hours ago, which counts as too old.
        cloud.Requests.Enqueue(CloudPeer.DataRequest("doctors", DateTime.UtcNow));
        cloud.Requests.Enqueue(CloudPeer.DataRequest("getpatients", DateTime.UtcNow.AddHours(-2)));

        var doctors = await cloud.Posted("parental-nagging", "\"clinicians\"");
        Assert.Contains("\"requestType\":\"whatsaVCRfineIllHelp\"", doctors);
        Assert.Contains("\"integration_doctor_id\":\"khan\"", doctors);
        // The stale getpatients request is answered with the SorryIwasAsleep request type instead
        // of data.
        await cloud.Posted("parental-nagging", "\"requestType\":\"SorryIwasAsleep\"");
    }

    [Fact]
    public async Task BlockedRequestsAreAnsweredWithoutThePracticeSystem()
    {
        using var systmOne = new SystmOnePeer(SystmOneTests.Answer, 40700);
        using var cloud = new CloudPeer { PmsSettings = PmsSettings.Replace("DEVICEID", "dev-1") };
        using var service = new ServiceHost(Settings(cloud, blockRequests: true));
        await service.WaitForOutput("connection with SystmOne established");

        cloud.Requests.Enqueue(CloudPeer.DataRequest("arrival", DateTime.UtcNow, extra: "\"integration_appointment_id\":\"a1\","));

        Assert.Contains("Operation blocked", await cloud.Posted("parental-nagging", "\"type\":\"arrival\""));
        // An arrival would reach the SystmOnePeer as UpdatePatientRecord, and none is seen.
        Assert.DoesNotContain(systmOne.Requests, request => request.DocumentElement!["Function"]!.InnerText == "UpdatePatientRecord");
    }

    [Fact]
    public async Task RequestsForAnotherSiteGoToItsPeerAndThePeersAnswerIsPosted()
    {
        using var cloud = new CloudPeer();
        using var peer = new TcpPeer();
        var settings = ConnectJobTests.Integrating(cloud);
        settings.ContactAdmin = true;
        // There is no Active flag and no SystmOnePeer here, so only forwarding to the Hillside
        // peer is exercised.
        settings.PmsSettings = new() { Provider = "SystmOne", Site = "Riverside" };
        using var service = new ServiceHost(settings);
        // The TcpPeer is registered as a Hillside service, and the test waits until two services
        // are known (this one and the peer). The registration socket is then disposed.
        using (Registration.Register(service, peer.Port, Guid.NewGuid(), false, "Hillside"))
        {
            await Registration.WaitForServices(service, 2);
        }

        cloud.Requests.Enqueue(CloudPeer.DataRequest("locations", DateTime.UtcNow, site: "Hillside"));
        // The forwarded PmsRequest carries the cloud request under Data.request and names this
        // service's port as Sender, so the peer knows where to answer.
        var forwarded = JsonSerializer.Deserialize<JsonElement>(await peer.WaitFor(message => message.Contains("PmsRequest")));
        Assert.Equal("locations", forwarded.GetProperty("Data").GetProperty("request").GetProperty("request")[0].GetProperty("type").GetString());
        Assert.Equal(service.Port, forwarded.GetProperty("Sender").GetProperty("Port").GetInt32());

        // A response sent on the service's own port plays the peer's answer, and it is posted to
        // the cloud marked fromPeer.
        service.Send(Registration.PmsResponse("from-peer-1"));
        Assert.Contains("\"fromPeer\":true", await cloud.Posted("parental-nagging", "\"requestId\":\"from-peer-1\""));
    }
}
