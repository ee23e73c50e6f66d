/*
 * Tests EmisWebWorker on top of a fake connector and EmisWebConnector on top of a fake API, so no
 * EMIS installation is needed. FakeConnector answers with the Organisation and Booked constants
 * and records filed XML and status changes for the assertions. FakeApi returns whatever outcome
 * the test sets, which shows how the connector turns outcome codes into results or exceptions.
 */
using System.Xml;
using EM_PACC;
using PmsAdapters.EmisWeb;
using PmsAdapters.Enums;
using PmsAdapters.Exceptions;
using PmsAdapters.Models;

namespace Backend.Tests.Pms;

public class EmisWebTests
{
    /// <summary>
    /// One organisation, DBID 10 with location type 3, one location type, Main site, and one user,
    /// DBID 77, whom the filing test expects as the record's person.
    /// </summary>
    public const string Organisation = """
        <OrganisationInformation>
          <OrganisationList><Organisation><DBID>10</DBID><LocationName>Riverside Surgery</LocationName><LocationTypeId><DBID>3</DBID></LocationTypeId><Telephone1>0100</Telephone1><Address><Street>High St</Street><Town>Leeds</Town></Address></Organisation></OrganisationList>
          <LocationTypeList><LocationType><DBID>3</DBID><Description>Main site</Description></LocationType></LocationTypeList>
          <UserList><User><DBID>77</DBID><GUID>user-guid</GUID><FirstNames>API</FirstNames><LastName>User</LastName></User></UserList>
        </OrganisationInformation>
        """;

    /// <summary>
    /// Two bookings at site 3 with session holder 21: appointment 9001 for patient 501 has a date
    /// and time, and 9002 for patient 502 has neither. The holder's FirstNames is a single space
    /// and its WaitingTime is 5.
    /// </summary>
    public const string Booked = """
        <BookedPatients>
          <BookedList>
            <Booked><Patient><DBID>501</DBID><FirstNames>Ann</FirstNames><FamilyName>Lee</FamilyName><NhsNumber>9990001</NhsNumber></Patient>
              <Appointment><ID><DBID>9001</DBID></ID><Date>07/03/2024</Date><Time>09:30</Time><AppointmentSite>3</AppointmentSite><SlotType><ID>4</ID><Description>Routine</Description></SlotType><SessionHolder><DBID>21</DBID></SessionHolder></Appointment></Booked>
            <Booked><Patient><DBID>502</DBID><FirstNames>Bo</FirstNames></Patient>
              <Appointment><ID><DBID>9002</DBID></ID><AppointmentSite>3</AppointmentSite><SessionHolder><DBID>21</DBID></SessionHolder></Appointment></Booked>
          </BookedList>
          <SessionHolderList><SessionHolder><DBID>21</DBID><Title>Dr</Title><FirstNames> </FirstNames><LastName>Khan</LastName><WaitingTime>5</WaitingTime></SessionHolder></SessionHolderList>
        </BookedPatients>
        """;

    private sealed class FakeConnector : IEmisWebConnector
    {
        public List<string> Filed { get; } = new();
        public List<(int Appointment, int Status)> Statuses { get; } = new();
        public IPatientAccessEMISWebV4_1 Api => null!;
        public void FileRecord(string sessionId, string accessPassword, string patientId, string xml, string attachmentPath) => Filed.Add(xml);
        public string GetAppointmentSessions(string sessionId, int appsite, string slotType, string startDate, string endDate) => throw new NotSupportedException();
        /// <summary>
        /// Only site 10, the organisation's DBID, gets arrivals: the same bookings renumbered 9101
        /// and 9102. The test expects those two, so the worker asks with that site rather than the
        /// bookings' AppointmentSite 3.
        /// </summary>
        public string GetArrived(string sessionId, int within, int before, int appsite) => appsite == 10 ? Booked.Replace("9001", "9101").Replace("9002", "9102") : string.Empty;
        public string GetBookedPatients(string sessionId, int within, int before) => Booked;
        public string GetMedicalRecord(string sessionId, int patientId) => throw new NotSupportedException();
        public string GetOrganisation(string sessionId) => Organisation;
        public string GetSlotsForSessionV2(string sessionId, int appointmentSessionId) => throw new NotSupportedException();
        public EmisWebInitialisationResponse InitializeWithId(int applicationType, string ipAddress, string uci, string volumeGroup, string databaseName, string supplierId) => throw new NotSupportedException();
        public string Logon(string loginId, string username, string password) => throw new NotSupportedException();
        /// <summary>
        /// Records the change and always returns outcome 1.
        /// </summary>
        public int SetAppointmentStatus(string sessionId, int appointmentId, int status) { Statuses.Add((appointmentId, status)); return 1; }
    }

    /// <summary>
    /// UCI and volume group are single spaces; only the file-back flag varies between tests.
    /// </summary>
    private static EmisWebSettings Settings(bool fileBackAsComment = false) =>
        new("emis-1", "EmisWeb", fileBackAsComment, false, "127.0.0.1", "db", "sup", "user", "pass", " ", " ");

    [Fact]
    public void WorkerReadsThePracticeThroughTheConnector()
    {
        var connector = new FakeConnector();
        var worker = new EmisWebWorker(Settings(), "session", "req", connector);

        // An empty ID list gives every patient; a list of IDs keeps only those, as the call with
        // 502 below shows.
        var patients = worker.GetPatients([]);
        Assert.Equal(["501", "502"], patients.Select(p => p.IntegrationPatientId));
        // The NhsNumber element arrives as InsuranceNo.
        Assert.Equal("9990001", patients[0].InsuranceNo);
        Assert.Single(worker.GetPatients(["502"]));

        var clinician = Assert.Single(worker.GetClinicians([]));
        // Holder 21 becomes the only clinician; its blank FirstNames comes out as <NOT SET>.
        Assert.Equal(("21", "<NOT SET>", "Khan"), (clinician.IntegrationDoctorId, clinician.FirstName, clinician.LastName));

        // Locations are the organisation's name followed by each location type's description.
        Assert.Equal(["Riverside Surgery", "Main site"], worker.GetLocations([]).Select(l => l.LocationName));
        // The single appointment type comes from the location type Main site, not from the
        // booking's slot type Routine.
        Assert.Equal("Main site", Assert.Single(worker.GetAppointmentTypes()).IntegrationAppointmentTypeDescription);

        var appointments = worker.GetAllAppointments();
        // Booked appointments come first with status 1, then arrived ones with status 2.
        Assert.Equal(["9001:1", "9002:1", "9101:2", "9102:2"], appointments.Select(a => $"{a.IntegrationAppointmentId}:{a.AppointmentStatus}"));
        // 07/03/2024 is read day first as 7 March; the end is five minutes after 09:30, matching
        // holder 21's WaitingTime of 5.
        Assert.Equal(("2024-03-07T09:30:00", "2024-03-07T09:35:00"), (appointments[0].StartDate, appointments[0].EndDate));
        // Booking 9002 has no Date or Time, so its start stays null.
        Assert.Null(appointments[1].StartDate);

        worker.ArrivePatients("501", "9001");
        // Arriving appointment 9001 sends that ID with status 1 to the connector, once.
        Assert.Equal((9001, 1), connector.Statuses.Single());
    }

    [Fact]
    public void HealthAnswersAreFiledBackWithTheCodesSystmOneGets()
    {
        var connector = new FakeConnector();
        // A smoker at 15 a day, and asthma marked false with sleep marked true; the filed XML
        // holds two events for them.
        var update = new HealthUpdate { Smoking = new CtSmoking { SmokingState = true, SmokingValue = 15 }, Asthma = new CtAsthma { AsthmaState = false, AsthmaSleep = true } };

        // The same update is filed twice, first with fileBackAsComment on, so Filed[0] is the
        // comment form and Filed[1] the coded one.
        new EmisWebWorker(Settings(true), "session", "req", connector).SendHealthUpdate("501", update);
        new EmisWebWorker(Settings(), "session", "req", connector).SendHealthUpdate("501", update);

        var asComment = new XmlDocument();
        asComment.LoadXml(connector.Filed[0]);
        Assert.Equal(["77176002", "160604004"], asComment.SelectNodes("//Event/Code/Value")!.Cast<XmlNode>().Select(n => n.InnerText));
        Assert.Equal(["Comment", "Comment"], asComment.SelectNodes("//ConsultationElement/Header/Term")!.Cast<XmlNode>().Select(n => n.InnerText));
        // 15 a day falls in the 10 to 19 band, so the moderate smoker wording is filed.
        Assert.Contains("Moderate Smoker - The patient smokes 10 to 19 cigarettes a day (Arrive SNOMED)", connector.Filed[0]);
        // 77 is the DBID of the only user in Organisation.
        Assert.Equal("77", asComment.SelectSingleNode("//PeopleList/Person/RefID")!.InnerText);

        var coded = new XmlDocument();
        coded.LoadXml(connector.Filed[1]);
        // Without fileBackAsComment every header term is empty instead of Comment.
        Assert.All(coded.SelectNodes("//ConsultationElement/Header/Term")!.Cast<XmlNode>(), term => Assert.Equal(string.Empty, term.InnerText));
    }

    /// <summary>
    /// The EMIS API played by the test: each call answers with the outcome the test set.
    /// </summary>
    private sealed class FakeApi : IPatientAccessEMISWebV4_1
    {
        /// <summary>
        /// Starts at 1 so the first calls succeed; the test changes it between groups of calls.
        /// </summary>
        public int Outcome { get; set; } = 1;
        public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome) { sessionID = "session"; error = ""; outcome = Outcome; return null!; }
        public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome) => throw new NotSupportedException();
        /// <summary>
        /// Always sets the error text busy; the -1 case below expects it in the exception message.
        /// </summary>
        public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome) { organisation = "<org/>"; error = "busy"; outcome = Outcome; return null!; }
        public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome) { error = ""; outcome = Outcome; return null!; }
        public object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome) { error = ""; outcome = Outcome; return null!; }
        public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome) { booked = ""; error = ""; outcome = Outcome; return null!; }
        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID) { CDB = productName = version = ""; loginID = "login"; error = ""; outcome = Outcome; sessionID = ""; return null!; }
        public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome) => throw new NotSupportedException();
        public object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object vAppointmentSessions, out object vError, out object outcome) => throw new NotSupportedException();
        public object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome) => throw new NotSupportedException();
        public void _VtblGap1_7() { }
        public void _VtblGap2_3() { }
        public void _VtblGap3_1() { }
        public void _VtblGap4_4() { }
        public void _VtblGap5_2() { }
        public void _VtblGap6_5() { }
        public void _VtblGap7_8() { }
    }

    [Fact]
    public void ConnectorTurnsFailedOutcomesIntoExceptions()
    {
        var api = new FakeApi();
        var connector = new EmisWebConnector(api);
        // With outcome 1 each call passes the API's value through.
        Assert.Equal("<org/>", connector.GetOrganisation("s"));
        Assert.Equal("session", connector.Logon("login", "u", "p"));
        Assert.Equal(1, connector.InitializeWithId(2, "", "", "", "", "").Outcome);

        api.Outcome = 3;
        // Outcome 3 does not throw for GetBookedPatients, but Logon reads it as an authentication
        // failure and SetAppointmentStatus as already arrived.
        Assert.Equal(string.Empty, connector.GetBookedPatients("s", 1, 1));
        Assert.Throws<PmsAuthenticationException>(() => connector.Logon("login", "u", "p"));
        var arrival = Assert.Throws<PmsException>(() => connector.SetAppointmentStatus("s", 1, 1));
        // The arrival result travels in the exception's Data under Status.
        Assert.Equal(("Status already set", EArrivalResult.AppointmentAlreadyArrived), (arrival.Message, arrival.Data["Status"]));

        api.Outcome = -1;
        // Outcome -1 is a technical error; the message carries the API's error text after
        // "Technical error:".
        Assert.Equal("Technical error: busy", Assert.Throws<PmsException>(() => connector.GetOrganisation("s")).Message);
        var technical = Assert.Throws<PmsException>(() => connector.SetAppointmentStatus("s", 1, 1));
        // SetAppointmentStatus uses its own fixed message, without the API's text.
        Assert.Equal(("Technical Error", EArrivalResult.PmsInternalError), (technical.Message, technical.Data["Status"]));
    }
}
