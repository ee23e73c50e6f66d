/*
 * Maps an organisation metadata response for XmlSerializer. A ClientIntegrationResponse root holds
 * one Response that lists sites, users, slot type names and clinic type names, next to the same
 * error message and permanent-error pair used by the other responses. Sites carry an Address, and
 * users carry their access rights and group memberships as nested string lists. Address is also
 * used by the patient record demographics, so changing its elements affects both responses.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PmsAdapters.SystmOne
{
    /// <summary>
    /// The class name differs from the element it maps; only the XmlRoot attribute fixes the root
    /// name, which is the same root used by GetDiary and GetPatientRecord.
    /// </summary>
    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class OrganisationMetaData : SystmOneDataRequestBase
    {
        [XmlElement(ElementName = "Response")]
        public GetOrganisationMetaDataResponse Response { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Response")]
    public class GetOrganisationMetaDataResponse
    {
        /// <summary>
        /// Site, User, SlotType and ClinicType repeat directly under Response without wrapper
        /// elements, and each occurrence adds one entry to its list.
        /// </summary>
        [XmlElement(ElementName = "Site")]
        public List<Site> Site { get; set; } = null!;

        [XmlElement(ElementName = "User")]
        public List<DoctorUser> User { get; set; } = null!;

        /// <summary>
        /// SlotType and ClinicType are plain strings, each taken from one element's text.
        /// </summary>
        [XmlElement(ElementName = "SlotType")]
        public List<string> SlotType { get; set; } = null!;

        [XmlElement(ElementName = "ClinicType")]
        public List<string> ClinicType { get; set; } = null!;

        [XmlElement(ElementName = "ErrorMessage")]
        public string ErrorMessage { get; set; } = null!;

        [XmlElement(ElementName = "PermanentError")]
        public bool PermanentError { get; set; }
    }

    [XmlRoot("Site")]
    public class Site
    {
        [XmlElement("Name")]
        public string Name { get; set; } = null!;

        /// <summary>
        /// The XML element is ID in capitals, and because matching is case-sensitive an element
        /// named Id would not bind here.
        /// </summary>
        [XmlElement("ID")]
        public string Id { get; set; } = null!;

        [XmlElement("Telephone")]
        public string Telephone { get; set; } = null!;

        [XmlElement("Address")]
        public Address Address { get; set; } = null!;

        [XmlElement("Email")]
        public string Email { get; set; } = null!;
    }

    [XmlRoot("User")]
    public class DoctorUser
    {
        [XmlElement("Title")]
        public string Title { get; set; } = null!;

        [XmlElement("FirstName")]
        public string FirstName { get; set; } = null!;

        [XmlElement("MiddleNames")]
        public string MiddleNames { get; set; } = null!;

        [XmlElement("Surname")]
        public string Surname { get; set; } = null!;

        [XmlElement("UserName")]
        public string Username { get; set; } = null!;

        [XmlElement("Gender")]
        public string Gender { get; set; } = null!;

        [XmlElement("Role")]
        public string Role { get; set; } = null!;

        [XmlElement("RoleCode")]
        public string RoleCode { get; set; } = null!;

        /// <summary>
        /// The identifier and its type are separate strings, and nothing here ties the format of
        /// one to the other.
        /// </summary>
        [XmlElement("NationalID")]
        public string NationalId { get; set; } = null!;

        [XmlElement("NationalIDType")]
        public string NationalIdType { get; set; } = null!;

        /// <summary>
        /// AccessRights and UserGroups each wrap a repeated inner element, Access and Group
        /// respectively, and those become the string lists below.
        /// </summary>
        [XmlElement("AccessRights")]
        public AccessRights AccessRights { get; set; } = null!;

        [XmlElement("UserGroups")]
        public UserGroups UserGroups { get; set; } = null!;
    }


    [XmlRoot("Address")]
    public class Address
    {
        [XmlElement("HouseNumber")]
        public string HouseNumber { get; set; } = null!;

        [XmlElement("Road")]
        public string Road { get; set; } = null!;

        [XmlElement("Town")]
        public string Town { get; set; } = null!;

        [XmlElement("County")]
        public string County { get; set; } = null!;

        [XmlElement("Postcode")]
        public string Postcode { get; set; } = null!;

        /// <summary>
        /// Fax sits inside the address block in this XML, so it is read here rather than alongside
        /// the site's telephone number.
        /// </summary>
        [XmlElement("Fax")]
        public string Fax { get; set; } = null!;
    }

    [XmlRoot("AccessRights")]
    public class AccessRights
    {
        /// <summary>
        /// Each Access element directly inside AccessRights adds one string.
        /// </summary>
        [XmlElement("Access")]
        public List<string> Access { get; set; } = null!;
    }

    [XmlRoot("UserGroups")]
    public class UserGroups
    {
        /// <summary>
        /// Each Group element directly inside UserGroups adds one string.
        /// </summary>
        [XmlElement("Group")]
        public List<string> Group { get; set; } = null!;
    }
}
