/*
 * Tests drive a SystmOneWorker against a loopback TCP listener that stands in for the practice
 * system's socket. SystmOnePeer accepts a connection, reads one XML request up to its closing
 * ClientIntegrationRequest tag, records it, and writes back whatever the answer function builds
 * from the request's Function element. Answer maps each function to a canned
 * ClientIntegrationResponse from Reply. It serves a diary of six appointments under three
 * identities and a patient lookup that succeeds for only one NHS number. The tests check how the
 * worker maps those replies into its models and what XML it sends for arrivals and health updates.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using PmsAdapters.Enums;
using PmsAdapters.Exceptions;
using PmsAdapters.Models;
using PmsAdapters.SystmOne;

namespace Backend.Tests.Pms;

/// <summary>
/// SystmOne's local socket played by the test: one request a connection, answered by function.
/// </summary>
public sealed class SystmOnePeer : IDisposable
{
    /// <summary>
    /// Bound to loopback with port 0 by default, so the OS picks a free port, which Port reads back
    /// once the listener has started.
    /// </summary>
    private readonly TcpListener _listener;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// Every parsed request in arrival order, so tests can inspect the last one the worker sent;
    /// adds happen on the accept loop's thread under a lock on the list.
    /// </summary>
    public List<XmlDocument> Requests { get; } = new();

    public SystmOnePeer(Func<string, XmlDocument, string> answer, int port = 0)
    {
        _listener = new(IPAddress.Loopback, port);
        _listener.Start();
        // The accept loop runs on a background task that nobody awaits; stopping the listener in
        // Dispose makes the pending accept fail, which ends the loop.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                // The client is disposed at the end of each iteration, so each connection carries
                // exactly one request and one reply.
                using var client = await _listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var text = string.Empty;
                var buffer = new byte[65536];
                // Chunks are appended until the closing tag shows up, so a request split over
                // several reads is still parsed whole; a request that never ends with that tag
                // keeps the loop reading.
                while (!text.Contains("</ClientIntegrationRequest>"))
                {
                    text += Encoding.UTF8.GetString(buffer, 0, await stream.ReadAsync(buffer));
                }
                var request = new XmlDocument();
                request.LoadXml(text);
                lock (Requests) Requests.Add(request);
                // The text of the root's Function element picks the reply; a request without one
                // throws inside the background task instead of being answered.
                var reply = Encoding.UTF8.GetBytes(answer(request.DocumentElement!["Function"]!.InnerText, request));
                await stream.WriteAsync(reply);
            }
        });
    }

    public void Dispose() => _listener.Stop();
}

public class SystmOneTests
{
    /// <summary>
    /// The DeviceID in every reply is dev-1, the same device id the worker's settings carry.
    /// </summary>
    public static string Reply(string function, string response) =>
        $"<ClientIntegrationResponse><DeviceID>dev-1</DeviceID><Function>{function}</Function><FunctionVersion>1.0</FunctionVersion><Response>{response}</Response></ClientIntegrationResponse>";

    /// <summary>
    /// One site, two users and one slot type; only the first user has the Sees Patients right and
    /// an empty FirstName, which the clinician test expects to come back as a single clinician with
    /// first name "&lt;NOT SET&gt;".
    /// </summary>
    private const string Organisation = """
        <Site><Name>Riverside</Name><Telephone>0100</Telephone><Address><HouseNumber>1</HouseNumber><Road>High St</Road></Address></Site>
        <User><Title>Dr</Title><FirstName></FirstName><Surname>Khan</Surname><UserName>khan</UserName><AccessRights><Access>Sees Patients</Access></AccessRights></User>
        <User><FirstName>Rita</FirstName><Surname>Desk</Surname><UserName>desk</UserName><AccessRights><Access>Reception</Access></AccessRights></User>
        <SlotType>Routine</SlotType>
        """;

    /// <summary>
    /// Every slot lasts 15 minutes, so the expected EndDate is 15 minutes after DateTimeStart, and
    /// SlotLength is "15".
    /// </summary>
    private static string Appointment(string id, string status, string flag = "", string site = "Riverside") =>
        $"<Appointment><AppointmentUID>{id}</AppointmentUID><Status>{status}</Status><Flag>{flag}</Flag><Clinic><UserName>khan</UserName><SiteName>{site}</SiteName><Slot><SlotType>Routine</SlotType><DateTimeStart>2024-03-07T09:50:00</DateTimeStart><Duration>15</Duration></Slot></Clinic></Appointment>";

    /// <summary>
    /// The diary holds a1 to a4 under NHS number 111, a5 under pseudo number P22 and a6 under an
    /// empty identity. The test expects a4 (another site) and a6 (no identity) to be dropped, and
    /// a3 (flagged as a telephone appointment) to be dropped only when virtual filtering is on. The
    /// patient lookup matches an NhsNumber element, while the diary uses NHSNumber. Any other
    /// function gets RecordState Updated, unless its AppointmentUID is "missing".
    /// </summary>
    public static string Answer(string function, XmlDocument request) => function switch
    {
        "GetOrganisationMetaData" => Reply(function, Organisation),
        "GetDiary" => Reply(function,
            "<Result><Identity><NHSNumber>111</NHSNumber></Identity>" + Appointment("a1", "Booked") + Appointment("a2", "Waiting") + Appointment("a3", "Did Not Attend", "Telephone Appointment") + Appointment("a4", "Booked", site: "Elsewhere") + "</Result>" +
            "<Result><Identity><PseudoNumber>P22</PseudoNumber></Identity>" + Appointment("a5", "Finished") + "</Result>" +
            "<Result><Identity></Identity>" + Appointment("a6", "Booked") + "</Result>"),
        "GetPatientRecord" => request.SelectSingleNode("//Identity/NhsNumber")?.InnerText == "111"
            ? Reply(function, "<Demographics><FirstName>Zoë</FirstName><Surname>Lee</Surname><DateOfBirth>1980-04-07</DateOfBirth><Sex>M</Sex><Ethnicity Term=\"White\" /></Demographics>")
            : Reply(function, "<ErrorMessage>Patient not found</ErrorMessage>"),
        _ => Reply(function, request.SelectSingleNode("//AppointmentUID")?.InnerText == "missing" ? "<ErrorMessage>No such appointment</ErrorMessage>" : "<RecordState>Updated</RecordState>")
    };

    /// <summary>
    /// The settings and the connector both point at the peer's port, and the settings carry dev-1
    /// as device id; the flag is passed as the fourth settings argument.
    /// </summary>
    private static SystmOneWorker Worker(SystmOnePeer peer, bool filterOutVirtualAppointments) =>
        new(new SystmOneSettings("s1-1", "SystmOne", false, filterOutVirtualAppointments, "cid", "tsid", "type", "key", "dev-1", "127.0.0.1", peer.Port, "u", "p"),
            "req", new SystmOneSocketConnector("127.0.0.1", peer.Port, CancellationToken.None));

    [Fact]
    public void WorkerReadsThePracticeOverItsSocket()
    {
        using var peer = new SystmOnePeer(Answer);
        var worker = Worker(peer, false);

        var appointments = worker.GetAllAppointments();
        // Patient ids pair the identifier with its kind: NHS for an NHS number (111:NHS) and PN
        // for a pseudo number (P22:PN); statuses are expected as Booked 1, Waiting 2, Finished 4
        // and Did Not Attend 6.
        Assert.Equal(["a1:1:111:NHS", "a2:2:111:NHS", "a3:6:111:NHS", "a5:4:P22:PN"], appointments.Select(a => $"{a.IntegrationAppointmentId}:{a.AppointmentStatus}:{a.IntegrationPatientId}"));
        Assert.Equal(("2024-03-07T09:50:00", "2024-03-07T10:05:00", "15"), (appointments[0].StartDate, appointments[0].EndDate, appointments[0].SlotLength));
        Assert.DoesNotContain(Worker(peer, true).GetAllAppointments(), a => a.IntegrationAppointmentId == "a3");

        // Only 111:NHS yields a patient: the P22 lookup gets "Patient not found", and an id
        // without a colon is expected to produce nothing.
        var patient = Assert.Single(worker.GetPatients(["111:NHS", "P22:PN", "nocolon"]));
        // The ISO date of birth is expected in day/month/year form, sex M as "1", and ethnicity
        // taken from the Term attribute.
        Assert.Equal(("111:NHS", "Zoë", "07/04/1980", "1", "White"), (patient.IntegrationPatientId, patient.FirstName, patient.Dob, patient.Sex, patient.Ethnicity));
        // The last request must be the pseudo number lookup, so the colon-less id, listed after
        // it, is expected to send nothing to the socket.
        Assert.Equal("P22", peer.Requests.Last().SelectSingleNode("//Identity/PseudoNumber")!.InnerText);

        var clinician = Assert.Single(worker.GetClinicians([]));
        Assert.Equal(("khan", "<NOT SET>", "Khan"), (clinician.IntegrationDoctorId, clinician.FirstName, clinician.LastName));
        Assert.Equal("Riverside", Assert.Single(worker.GetLocations(["Riverside"])).IntegrationLocationId);
        Assert.Equal("Routine", Assert.Single(worker.GetAppointmentTypes()).IntegrationAppointmentTypeId);
    }

    [Fact]
    public void ArrivalAndFileBackGoOutAsPatientRecordUpdates()
    {
        using var peer = new SystmOnePeer(Answer);
        var worker = Worker(peer, false);

        // The arrival is expected to go out as an update carrying the appointment id, an
        // Appointment Status of Arrived, and the NHS number taken from the part before the colon.
        worker.ArrivePatients("111:NHS", "a1");
        Assert.Equal(("a1", "Arrived", "111"), (peer.Requests.Last().SelectSingleNode("//AppointmentUID")!.InnerText, peer.Requests.Last().SelectSingleNode("//Appointment/Status")!.InnerText, peer.Requests.Last().SelectSingleNode("//Identity/NhsNumber")!.InnerText));

        // A SNOMED code is expected in the Code attribute of ClinicalCode/Code, and the non-ASCII
        // text has to survive the UTF-8 round trip through the socket.
        worker.SendHealthUpdateV2("P22:PN", [new SnomedData("123", "label", "café", null, null, null)]);
        Assert.Equal("123", ((XmlElement)peer.Requests.Last().SelectSingleNode("//ClinicalCode/Code")!).GetAttribute("Code"));
        Assert.Contains("café", peer.Requests.Last().OuterXml);

        // The ErrorMessage reply for the "missing" appointment is expected to surface as a
        // PmsException whose Data["Status"] is PmsInternalError.
        var failure = Assert.Throws<PmsException>(() => worker.ArrivePatients("111:NHS", "missing"));
        Assert.Equal(EArrivalResult.PmsInternalError, failure.Data["Status"]);
    }
}
