/*
 * Maps a single patient record response for XmlSerializer. Under the shared
 * ClientIntegrationResponse root, Response holds one Identity, the Demographics block, a Clinical
 * section and an empty NonClinical section, together with the usual error message and
 * permanent-error flag. The Clinical section is a list of timestamped events, each carrying coded
 * entries. Coded values such as marital status, ethnicity, main language and each clinical code
 * are read from attributes into ElementCode. Identity and Address are shared with the diary and
 * organisation metadata types.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PmsAdapters.SystmOne
{
    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class GetPatientRecord : SystmOneDataRequestBase
    {
        [XmlElement("Response")]
        public GetPatientRecordResponse Response { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Response")]
    public class GetPatientRecordResponse
    {
        [XmlElement(ElementName = "Identity")]
        public Identity Identity { get; set; } = null!;

        [XmlElement(ElementName = "Demographics")]
        public GetPatientRecordDemographics Demographics { get; set; } = null!;

        [XmlElement(ElementName = "Clinical")]
        public GetPatientRecordClinical Clinical { get; set; } = null!;

        [XmlElement(ElementName = "NonClinical")]
        public GetPatientRecordNonClinical NonClinical { get; set; } = null!;

        [XmlElement(ElementName = "ErrorMessage")]
        public string ErrorMessage { get; set; } = null!;

        [XmlElement(ElementName = "PermanentError")]
        public bool PermanentError { get; set; }
    }

    /// <summary>
    /// GetDiaryResponseResult also uses Identity, so any change to these three identifier elements
    /// affects both diary rows and patient records.
    /// </summary>
    [XmlRoot(ElementName = "Identity")]
    public class Identity
    {
        [XmlElement(ElementName = "PseudoNumber")]
        public string PseudoNumber { get; set; } = null!;

        /// <summary>
        /// The element name NHSNumber keeps its capitals, since matching is case-sensitive.
        /// </summary>
        [XmlElement(ElementName = "NHSNumber")]
        public string NhsNumber { get; set; } = null!;

        [XmlElement(ElementName = "StrategicReportingIdentifier")]
        public string StrategicReportingIdentifier { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Demographics")]
    public class GetPatientRecordDemographics
    {
        [XmlElement(ElementName = "Title")]
        public string Title { get; set; } = null!;

        [XmlElement(ElementName = "FirstName")]
        public string FirstName { get; set; } = null!;

        [XmlElement(ElementName = "MiddleNames")]
        public string MiddleNames { get; set; } = null!;

        [XmlElement(ElementName = "Surname")]
        public string Surname { get; set; } = null!;

        [XmlElement(ElementName = "DateOfBirth")]
        public string DateOfBirth { get; set; } = null!;

        [XmlElement(ElementName = "Sex")]
        public string Sex { get; set; } = null!;

        /// <summary>
        /// MaritalStatus, Ethnicity and MainLanguage are elements whose Scheme, Code and Term
        /// values come from attributes, not from child elements.
        /// </summary>
        [XmlElement(ElementName = "MaritalStatus")]
        public ElementCode MaritalStatus { get; set; } = null!;

        [XmlElement(ElementName = "Ethnicity")]
        public ElementCode Ethnicity { get; set; } = null!;

        [XmlElement(ElementName = "MainLanguage")]
        public ElementCode MainLanguage { get; set; } = null!;

        /// <summary>
        /// EnglishSpeaker and SmsConsent stay strings, so their values are not checked as booleans
        /// while reading.
        /// </summary>
        [XmlElement(ElementName = "EnglishSpeaker")]
        public string EnglishSpeaker { get; set; } = null!;

        [XmlElement(ElementName = "Address")]
        public Address Address { get; set; } = null!;

        [XmlElement(ElementName = "HomeTelephone")]
        public string HomeTelephone { get; set; } = null!;

        [XmlElement(ElementName = "WorkTelephone")]
        public string WorkTelephone { get; set; } = null!;

        [XmlElement(ElementName = "MobileTelephone")]
        public string MobileTelephone { get; set; } = null!;

        [XmlElement(ElementName = "AlternateTelephone")]
        public string AlternateTelephone { get; set; } = null!;

        [XmlElement(ElementName = "EmailAddress")]
        public string EmailAddress { get; set; } = null!;

        [XmlElement(ElementName = "SMSConsent")]
        public string SmsConsent { get; set; } = null!;

        [XmlElement(ElementName = "UsualGPUserName")]
        public string UsualGpUsername { get; set; } = null!;
    }

    /// <summary>
    /// The root name Code applies only when ElementCode is the document root. As a property, its
    /// element name comes from that property's own XmlElement, such as MaritalStatus, or Code
    /// inside ClinicalCode.
    /// </summary>
    [XmlRoot(ElementName = "Code")]
    public class ElementCode
    {
        /// <summary>
        /// XmlAttribute with no name uses the property name, so the attributes must be spelled
        /// exactly Scheme, Code and Term.
        /// </summary>
        [XmlAttribute]
        public string Scheme { get; set; } = null!;

        [XmlAttribute]
        public string Code { get; set; } = null!;

        [XmlAttribute]
        public string Term { get; set; } = null!;
    }


    [XmlRoot(ElementName = "Clinical")]
    public class GetPatientRecordClinical
    {
        /// <summary>
        /// Each Event element directly under Clinical becomes one list entry.
        /// </summary>
        [XmlElement(ElementName = "Event")]
        public List<Event> Events { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Event")]
    public class Event
    {
        /// <summary>
        /// Unlike the string dates elsewhere, this attribute is parsed as an XML dateTime. A value
        /// in another format makes deserialization throw, and an absent attribute leaves
        /// default(DateTime).
        /// </summary>
        [XmlAttribute("DateTime")]
        public DateTime DateTime { get; set; }

        [XmlAttribute("UserName")]
        public string Username { get; set; } = null!;

        [XmlAttribute("DoneBy")]
        public string DoneBy { get; set; } = null!;

        [XmlAttribute("DoneAt")]
        public string DoneAt { get; set; } = null!;

        [XmlAttribute("Software")]
        public string Software { get; set; } = null!;

        [XmlAttribute("EventUID")]
        public string EventUid { get; set; } = null!;

        /// <summary>
        /// ClinicalCode repeats inside an Event with no wrapper, giving one entry per code.
        /// </summary>
        [XmlElement(ElementName = "ClinicalCode")]
        public List<ClinicalCode> ClinicalCodes { get; set; } = null!;
    }

    [XmlRoot(ElementName = "ClinicalCode")]
    public class ClinicalCode
    {
        /// <summary>
        /// The Code child element supplies the ElementCode through its attributes, and FreeText is
        /// read from a sibling element.
        /// </summary>
        [XmlElement(ElementName = "Code")]
        public ElementCode Code { get; set; } = null!;

        [XmlElement(ElementName = "FreeText")]
        public string FreeText { get; set; } = null!;
    }

    /// <summary>
    /// No members are mapped, so any content under NonClinical is skipped when reading.
    /// </summary>
    [XmlRoot(ElementName = "NonClinical")]
    public class GetPatientRecordNonClinical
    {

    }
}
