/*
 * XML shapes for a diary response whose root element is ClientIntegrationResponse, mapped for
 * XmlSerializer. The root wraps one Response, which carries a list of Result entries plus an error
 * message and a permanent-error flag. Each Result pairs a patient Identity and Demographics with a
 * list of appointments. Each appointment nests a Clinic, which in turn nests its Slot. Dates and
 * times stay as strings here, so any parsing of them is left to callers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PmsAdapters.SystmOne
{
    /// <summary>
    /// Shares the ClientIntegrationResponse root name with OrganisationMetaData and
    /// GetPatientRecord. Each type must be read with its own serializer, because the root name
    /// alone does not tell the responses apart.
    /// </summary>
    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class GetDiary : SystmOneDataRequestBase
    {
        [XmlElement(ElementName = "Response")]
        public GetDiaryResponse Response { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Response")]
    public class GetDiaryResponse
    {
        /// <summary>
        /// Because XmlElement sits on a list, each repeated Result element directly under Response
        /// adds one entry, with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "Result")]
        public List<GetDiaryResponseResult> Result { get; set; } = null!;

        [XmlElement(ElementName = "ErrorMessage")]
        public string ErrorMessage { get; set; } = null!;

        /// <summary>
        /// Read by XML boolean rules, so true, false, 1 and 0 are accepted. It stays false when the
        /// element is absent.
        /// </summary>
        [XmlElement(ElementName = "PermanentError")]
        public bool PermanentError { get; set; }
    }

    [XmlRoot(ElementName = "Result")]
    public class GetDiaryResponseResult
    {
        [XmlElement(ElementName = "Identity")]
        public Identity Identity { get; set; } = null!;

        [XmlElement(ElementName = "Demographics")]
        public GetDiaryResponseDemographics Demographics { get; set; } = null!;

        /// <summary>
        /// Unwrapped in the same way: each Appointment element inside a Result adds one entry.
        /// </summary>
        [XmlElement(ElementName = "Appointment")]
        public List<GetDiaryResponseAppointment> Appointment { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Demographics")]
    public class GetDiaryResponseDemographics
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
    }

    [XmlRoot(ElementName = "Appointment")]
    public class GetDiaryResponseAppointment
    {
        /// <summary>
        /// The slot timing sits two levels down, under Clinic and then Slot, rather than on the
        /// appointment itself.
        /// </summary>
        [XmlElement(ElementName = "Clinic")]
        public ClientIntegrationResponseAppointmentsClinic Clinic { get; set; } = null!;

        [XmlElement(ElementName = "AppointmentUID")]
        public string AppointmentUid { get; set; } = null!;

        [XmlElement(ElementName = "Status")]
        public string Status { get; set; } = null!;

        [XmlElement(ElementName = "Flag")]
        public string Flag { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Clinic")]
    public class ClientIntegrationResponseAppointmentsClinic
    {

        /// <summary>
        /// The XML element is UserName while the property is Username. Only the XmlElement name has
        /// to match the XML, and that match is case-sensitive.
        /// </summary>
        [XmlElement(ElementName = "UserName")]
        public string Username { get; set; } = null!;

        [XmlElement(ElementName = "SiteName")]
        public string SiteName { get; set; } = null!;

        [XmlElement(ElementName = "ClinicType")]
        public string ClinicType { get; set; } = null!;

        [XmlElement(ElementName = "Slot")]
        public ClientIntegrationResponseAppointmentsSlot Slot { get; set; } = null!;
    }

    [XmlRoot(ElementName = "Slot")]
    public class ClientIntegrationResponseAppointmentsSlot
    {
        [XmlElement(ElementName = "SlotType")]
        public string SlotType { get; set; } = null!;

        /// <summary>
        /// Kept as raw text, so its date and time format is not checked during deserialization.
        /// </summary>
        [XmlElement(ElementName = "DateTimeStart")]
        public string DateTimeStart { get; set; } = null!;

        /// <summary>
        /// Parsed as an XML double, so a non-numeric value makes deserialization fail, while an
        /// absent element leaves 0.
        /// </summary>
        [XmlElement(ElementName = "Duration")]
        public double Duration { get; set; }
    }
}
