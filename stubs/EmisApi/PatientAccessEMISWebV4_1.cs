// Stand-in for the EMIS API's COM class (EM_PACC.PatientAccessEMISWebV4_1), compiled into
// PmsAdapters in place of the COM declaration on machines without COM. It works over a data folder
// named by the EMIS_STUB_DATA environment variable:
//   logon.txt         the user name and password it accepts, one a line
//   organisation.xml  the practice (OrganisationInformation)
//   booked.xml        the booked appointments (BookedPatients)
//   arrived.xml       the arrived appointments (BookedPatients); SetAppointmentStatus moves a booking here
//   filed/            each FileRecord call's XML, one file a call
// Only the members the connector calls work; the others throw NotSupportedException.
using System.Xml;

namespace EM_PACC;

public class PatientAccessEMISWebV4_1 : IPatientAccessEMISWebV4_1
{
    private readonly string _folder = Environment.GetEnvironmentVariable("EMIS_STUB_DATA") ?? "EmisData";
    private readonly HashSet<string> _loginIds = new();
    private readonly HashSet<string> _sessions = new();

    public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID,
        out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
    {
        CDB = databaseName;
        productName = "EMIS Web stand-in";
        version = "4.1";
        var id = Guid.NewGuid().ToString();
        _loginIds.Add(id);
        loginID = id;
        error = string.Empty;
        outcome = 1;
        sessionID = string.Empty;
        return null!;
    }

    public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
    {
        sessionID = string.Empty;
        error = string.Empty;
        var accepted = File.ReadAllLines(Path.Combine(_folder, "logon.txt"));
        if (!_loginIds.Contains(loginID))
        {
            outcome = 4;
        }
        else if (accepted.Length < 2 || accepted[0] != userName || accepted[1] != password)
        {
            outcome = 3;
        }
        else
        {
            var session = Guid.NewGuid().ToString();
            _sessions.Add(session);
            sessionID = session;
            outcome = 1;
        }
        return null!;
    }

    public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
    {
        organisation = Answer(sessionID, "organisation.xml", out error, out outcome);
        return null!;
    }

    public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
    {
        booked = Answer(sessionID, "booked.xml", out error, out outcome);
        return null!;
    }

    /// <summary>
    /// The arrived appointments at the site appsite.
    /// </summary>
    public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome)
    {
        var document = new XmlDocument();
        document.LoadXml((string)Answer(sessionID, "arrived.xml", out error, out outcome));
        foreach (var booking in Bookings(document).Where(booking => booking["Appointment"]?["AppointmentSite"]?.InnerText != appsite.ToString()))
        {
            booking.ParentNode!.RemoveChild(booking);
        }
        arrived = document.OuterXml;
        return null!;
    }

    public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
    {
        error = string.Empty;
        outcome = _sessions.Contains(sessionID) ? 1 : 2;
        if ((int)outcome == 1)
        {
            var filed = Directory.CreateDirectory(Path.Combine(_folder, "filed"));
            File.WriteAllText(Path.Combine(filed.FullName, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{patientID}.xml"), xml);
        }
        return null!;
    }

    /// <summary>
    /// Arrives a booked appointment: it moves from booked.xml to arrived.xml.
    /// </summary>
    public object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome)
    {
        error = string.Empty;
        if (!_sessions.Contains(sessionID))
        {
            outcome = 2;
            return null!;
        }

        var booked = Load("booked.xml");
        var arrived = Load("arrived.xml");
        XmlElement? Find(XmlDocument document) =>
            Bookings(document).FirstOrDefault(booking => booking["Appointment"]?["ID"]?["DBID"]?.InnerText == appointmentID.ToString());

        var booking = Find(booked);
        if (booking == null)
        {
            outcome = Find(arrived) == null ? 5 : 3;
            return null!;
        }

        booking.ParentNode!.RemoveChild(booking);
        arrived.DocumentElement!["BookedList"]!.AppendChild(arrived.ImportNode(booking, true));
        foreach (XmlNode holder in booked.DocumentElement!["SessionHolderList"]!.ChildNodes)
        {
            var dbid = holder["DBID"]?.InnerText;
            if (!arrived.DocumentElement!["SessionHolderList"]!.ChildNodes.Cast<XmlNode>().Any(known => known["DBID"]?.InnerText == dbid))
            {
                arrived.DocumentElement["SessionHolderList"]!.AppendChild(arrived.ImportNode(holder, true));
            }
        }
        booked.Save(Path.Combine(_folder, "booked.xml"));
        arrived.Save(Path.Combine(_folder, "arrived.xml"));
        outcome = 1;
        return null!;
    }

    public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome) => throw new NotSupportedException();

    public object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object vAppointmentSessions, out object vError, out object outcome) => throw new NotSupportedException();

    public object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome) => throw new NotSupportedException();

    public void _VtblGap1_7() => throw new NotSupportedException();
    public void _VtblGap2_3() => throw new NotSupportedException();
    public void _VtblGap3_1() => throw new NotSupportedException();
    public void _VtblGap4_4() => throw new NotSupportedException();
    public void _VtblGap5_2() => throw new NotSupportedException();
    public void _VtblGap6_5() => throw new NotSupportedException();
    public void _VtblGap7_8() => throw new NotSupportedException();

    private object Answer(string sessionID, string file, out object error, out object outcome)
    {
        error = string.Empty;
        outcome = _sessions.Contains(sessionID) ? 1 : 2;
        return (int)outcome == 1 ? File.ReadAllText(Path.Combine(_folder, file)) : string.Empty;
    }

    private XmlDocument Load(string file)
    {
        var document = new XmlDocument();
        document.Load(Path.Combine(_folder, file));
        return document;
    }

    private static List<XmlElement> Bookings(XmlDocument document) =>
        document.GetElementsByTagName("Booked").Cast<XmlElement>().ToList();
}
