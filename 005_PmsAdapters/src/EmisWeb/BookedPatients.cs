/*
 * XML shapes for the EMIS booked-patients reply, laid out for XmlSerializer. Element names follow
 * the property names except where an attribute says otherwise. An appointment points at its
 * session holder by DBID rather than holding it. To find who a patient is booked with, a caller
 * matches Appointment.SessionHolder.DBID against the entries of SessionHolderList.
 */
using System.Xml.Serialization;

namespace PmsAdapters.EmisWeb;

/// <summary>
/// The booked (and arrived) appointments the EMIS API returns, with their patients and the
/// session holders they are booked with.
/// </summary>
[XmlRoot("BookedPatients")]
public class BookedPatients : IBookedPatients
{
    public BookedList BookedList { get; set; } = new();

    public SessionHolderList SessionHolderList { get; set; } = new();

    public string Time { get; set; }
}

public class BookedList
{
    /// <summary>
    /// XmlElement flattens the list, so each Booked element sits directly inside BookedList with no
    /// extra wrapper.
    /// </summary>
    [XmlElement("Booked")]
    public List<Booked> Booked { get; set; } = new();
}

public class Booked
{
    public Patient Patient { get; set; }

    public Appointment Appointment { get; set; }
}

public class Patient
{
    public int DBID { get; set; }
    public string Title { get; set; }
    public string FirstNames { get; set; }
    public string FamilyName { get; set; }
    /// <summary>
    /// Dates and times stay as the strings the API sent; nothing here parses them.
    /// </summary>
    public string DateOfBirth { get; set; }
    public string Sex { get; set; }
    public string NhsNumber { get; set; }
    public string Mobile { get; set; }
    public string HomeTelephone { get; set; }
    public string WorkTelephone { get; set; }
    public string Email { get; set; }
    public Address Address { get; set; }
}

public class Address
{
    public string HouseNameFlat { get; set; }
    public string Street { get; set; }
    public string Village { get; set; }
    public string Town { get; set; }
    public string County { get; set; }
    public string PostCode { get; set; }
}

public class Appointment
{
    /// <summary>
    /// The appointment's own ID is also a Reference, so its number is read as ID.DBID.
    /// </summary>
    public Reference ID { get; set; }
    public string Date { get; set; }
    public string Time { get; set; }
    public string AppointmentName { get; set; }
    public string AppointmentSite { get; set; }
    public SlotType SlotType { get; set; }
    public Reference SessionHolder { get; set; }
}

/// <summary>
/// A pointer to another record by its DBID.
/// </summary>
public class Reference
{
    public int DBID { get; set; }
}

public class SlotType
{
    public int ID { get; set; }
    public string Description { get; set; }
}

public class SessionHolderList
{
    /// <summary>
    /// The same flattening applies here: repeated SessionHolder elements sit directly under
    /// SessionHolderList.
    /// </summary>
    [XmlElement("SessionHolder")]
    public List<SessionHolder> SessionHolder { get; set; } = new();
}

public class SessionHolder
{
    public int DBID { get; set; }
    public string Title { get; set; }
    public string FirstNames { get; set; }
    public string LastName { get; set; }
    /// <summary>
    /// A missing WaitingTime element leaves the int at 0.
    /// </summary>
    public int WaitingTime { get; set; }
}
