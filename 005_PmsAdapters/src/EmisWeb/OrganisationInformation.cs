/*
 * Gives XmlSerializer the shapes to read practice XML laid out like the tests' Organisation
 * constant. Every list and the Address start non-null, so a missing wrapper element leaves an
 * empty collection instead of null.
 */
using System.Xml.Serialization;

namespace PmsAdapters.EmisWeb;

/// <summary>
/// The practice as the EMIS API describes it: its organisations (sites), location types and users.
/// </summary>
[XmlRoot("OrganisationInformation")]
public class OrganisationInformation
{
    public OrganisationList OrganisationList { get; set; } = new();

    public LocationTypeList LocationTypeList { get; set; } = new();

    public UserList UserList { get; set; } = new();
}

public class OrganisationList
{
    /// <summary>
    /// XmlElement makes each Organisation child of OrganisationList an item; without it
    /// XmlSerializer would expect the items inside an extra Organisation element.
    /// </summary>
    [XmlElement("Organisation")]
    public List<Organisation> Organisation { get; set; } = new();
}

public class Organisation
{
    public int DBID { get; set; }
    public string LocationName { get; set; }
    public Reference LocationTypeId { get; set; }
    public string Telephone1 { get; set; }
    public string Fax { get; set; }
    public string Email { get; set; }
    public Address Address { get; set; } = new();
}

public class LocationTypeList
{
    [XmlElement("LocationType")]
    public List<LocationType> LocationType { get; set; } = new();
}

public class LocationType
{
    public int DBID { get; set; }
    public string Description { get; set; }
}

public class UserList
{
    [XmlElement("User")]
    public List<User> User { get; set; } = new();
}

/// <summary>
/// Elements absent from the XML, such as Title and WaitingTime in the tests' user, keep their
/// defaults of null and 0.
/// </summary>
public class User
{
    public int DBID { get; set; }
    public string GUID { get; set; }
    public string Title { get; set; }
    public string FirstNames { get; set; }
    public string LastName { get; set; }
    public int WaitingTime { get; set; }
}
