/*
 * Implements the PmsWorker operations over an XML request and reply exchange. Each call builds a
 * request with the shared RequestXmlFormatter, sends it through the connector's
 * SystmOneSendReceive and parses the reply with XmlParser. Calls that fail throw PmsException when
 * the reply carries an ErrorMessage. Clinicians, locations, appointment types and the
 * site-to-location mapping used by GetAllAppointments all come from GetOrganisationData, which
 * sends a fresh metadata request on every call. Patient ids travel as 'number:NHS' or 'number:PN'
 * strings: GetAllAppointments and GetPatient build them, and GetPatients splits them apart again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Serialization;
using PmsAdapters;
using PmsAdapters.Enums;
using PmsAdapters.Exceptions;
using PmsAdapters.Models;

namespace PmsAdapters.SystmOne;

public class SystmOneWorker : PmsWorker
{
    /// <summary>
    /// The formatter builds every outgoing request. It is created once per worker from the
    /// settings' key and device id and the request id.
    /// </summary>
    private readonly RequestXmlFormatter _xmlFormatter;
    private readonly SystmOneSocketConnector _connector;
    /// <summary>
    /// This id is copied into the RequestId of each slot and patient this worker returns.
    /// </summary>
    private readonly string _requestId;

    public SystmOneWorker(SystmOneSettings settings, string requestId, dynamic connector) : base(settings)
    {
        // The request id is kept here and is also handed to the formatter.
        _requestId = requestId;
        _connector = connector;
        _xmlFormatter = new RequestXmlFormatter(settings.ApiKey, settings.DeviceID, "1.0", _requestId);
    }

    /// <summary>
    /// With no ids, the method looks up the patient of every slot from GetAllAppointments;
    /// otherwise it looks up each given id. A failed lookup makes GetPatient return null and is
    /// dropped, so the result can be shorter than the input. There is one lookup per slot or id, so
    /// a patient with two slots, or a repeated id, appears twice.
    /// </summary>
    public override PatientDemographics[] GetPatients(string[] ids)
    {
        var patientDemographicsList = new List<PatientDemographics>();

        if (ids.Length == 0)
        {
            foreach (AppointmentSlot slot in GetAllAppointments())
            {
                // Ids built by GetAllAppointments always carry a ':NHS' or ':PN' suffix, so this
                // branch needs no length check.
                var split = slot.IntegrationPatientId.Split(':');

                // The suffix decides which number is sent: '1234:NHS' gives healthcareNumber
                // '1234' and an empty pseudoNumber.
                var healthcareNumber = split[1] == "NHS" ? split[0] : string.Empty;
                var pseudoNumber = split[1] == "PN" ? split[0] : string.Empty;

                PatientDemographics patientDemographic = GetPatient(healthcareNumber, pseudoNumber);

                if (patientDemographic != null)
                {
                    patientDemographicsList.Add(patientDemographic);
                }
            }

            return patientDemographicsList.ToArray();
        }

        foreach (string id in ids)
        {
            var split = id.Split(':');

            // Ids with no colon are skipped because split[1] would be out of range; '1234' splits
            // into a single element.
            if (split is not { Length: >= 2 })
            {
                continue;
            }

            // An unrecognised suffix such as '1234:XX' leaves both numbers empty, and the lookup
            // is still sent.
            var healthcareNumber = split[1] == "NHS" ? split[0] : string.Empty;
            var pseudoNumber = split[1] == "PN" ? split[0] : string.Empty;

            PatientDemographics patientDemographic = GetPatient(healthcareNumber, pseudoNumber);

            if (patientDemographic != null)
            {
                patientDemographicsList.Add(patientDemographic);
            }
        }

        return patientDemographicsList.ToArray();
    }

    /// <summary>
    /// Fetches the full organisation metadata and filters it in memory. An empty ids array returns
    /// all clinicians, and ids that match no clinician are ignored.
    /// </summary>
    public override Clinician[] GetClinicians(string[] ids)
    {
        GetOrganisationData(out List<Clinician> listOfDoctors,
            out var listOfLocations, out List<AppointmentType> listOfAppointmentTypes);

        if (ids.Length == 0)
        {
            return listOfDoctors.ToArray();
        }

        return listOfDoctors.Where(d => ids.Contains(d.IntegrationDoctorId)).ToArray();
    }

    /// <summary>
    /// Location ids are the site names set in GetOrganisationData, so the ids passed here must be
    /// site names.
    /// </summary>
    public override Location[] GetLocations(string[] ids)
    {
        GetOrganisationData(out List<Clinician> listOfDoctors,
            out List<Location> listOfLocations, out var listOfAppointmentTypes);

        if (ids.Length == 0)
        {
            return listOfLocations.ToArray();
        }

        return listOfLocations.Where(l => ids.Contains(l.IntegrationLocationId)).ToArray();
    }

    /// <summary>
    /// Covers a window from two hours before to 24 hours after local time now: at 10:00 that runs
    /// from 08:00 today to 10:00 tomorrow. The diary reply is flattened into one AppointmentSlot
    /// per appointment. Patients with neither number are skipped, as are filtered telephone
    /// appointments and appointments whose site matches no known location.
    /// </summary>
    public override AppointmentSlot[] GetAllAppointments()
    {
        var appointments = new List<AppointmentSlot>();

        var currentTime = DateTime.Now;

        var fromDateTime = currentTime.AddHours(-2);
        var toDateTime = currentTime.AddHours(24);

        var getDiaryRequest = _xmlFormatter.GetBookedAppointmentsRequestXml(fromDateTime, toDateTime, "GetDiary");
        var getDiaryResponse = XmlParser<GetDiary>.ParseFromString(_connector.SystmOneSendReceive(getDiaryRequest));

        // A non-empty ErrorMessage aborts the whole call, and no partial list is returned.
        if (!string.IsNullOrEmpty(getDiaryResponse.Response.ErrorMessage))
        {
            throw new PmsException(getDiaryResponse.Response.ErrorMessage);
        }

        // This call is needed only to turn each appointment's site name into a location id, and it
        // costs a separate metadata request on every call.
        GetOrganisationData(out _, out List<Location> listOfLocations, out _);

        foreach (GetDiaryResponseResult result in getDiaryResponse.Response.Result)
        {
            var patientId = string.Empty;

            // The NHS number wins when both numbers are present. A result with neither number is
            // skipped along with all its appointments.
            if (!string.IsNullOrEmpty(result.Identity.NhsNumber))
            {
                patientId = $"{result.Identity.NhsNumber}:NHS";
            }
            else if (!string.IsNullOrEmpty(result.Identity.PseudoNumber))
            {
                patientId = $"{result.Identity.PseudoNumber}:PN";
            }
            else
            {
                continue;
            }

            foreach (GetDiaryResponseAppointment appointment in result.Appointment)
            {
                // The flag is compared by exact text, and the filter applies only when the setting
                // is on.
                if (PmsSettings.FilterOutVirtualAppointments && appointment.Flag == "Telephone Appointment")
                {
                    continue;
                }

                var startDate = string.Empty;
                var endDate = string.Empty;
                var slotLength = string.Empty;

                // When the start is missing, start, end and slot length stay empty strings, but
                // the slot is still added.
                if (!string.IsNullOrEmpty(appointment.Clinic.Slot.DateTimeStart))
                {
                    var format = "yyyy-MM-ddTHH:mm:ss";
                    // ParseExact throws on any other layout, and that exception ends the whole
                    // call.
                    var startLocalDatetime = DateTime.ParseExact(appointment.Clinic.Slot.DateTimeStart, format, CultureInfo.InvariantCulture);

                    // Duration is added as minutes: a 09:50 start with Duration 15 gives an end of
                    // 10:05.
                    var endLocalDatetime = startLocalDatetime.AddMinutes(appointment.Clinic.Slot.Duration);

                    // Escaping the separators keeps '-' and ':' literal whatever the current
                    // culture. The output matches the input layout, with no fractional seconds.
                    startDate = $"{startLocalDatetime:yyyy\\-MM\\-dd}T{startLocalDatetime:HH\\:mm\\:ss}";
                    endDate = $"{endLocalDatetime:yyyy\\-MM\\-dd}T{endLocalDatetime:HH\\:mm\\:ss}";
                    slotLength = appointment.Clinic.Slot.Duration.ToString();
                }

                // Location ids equal site names, so the match is on LocationName. An appointment
                // at an unknown site, or with no site, is dropped.
                string locationIntegrationId = listOfLocations.Find(location => location.LocationName == appointment.Clinic.SiteName)?.IntegrationLocationId;

                if (string.IsNullOrEmpty(locationIntegrationId))
                {
                    continue;
                }

                // Text statuses map to codes. Code '5' is never produced, and any unlisted status,
                // including null, falls back to '1'.
                var status = appointment.Status switch
                {
                    "Booked" => "1",
                    "Arrived" or "Waiting" => "2",
                    "In Progress" => "3",
                    "Finished" => "4",
                    "Did Not Attend" => "6",
                    _ => "1"
                };

                // IntegrationDoctorId is the clinic username, which matches the username-first id
                // given to clinicians in GetOrganisationData.
                appointments.Add(new AppointmentSlot
                {
                    IntegrationPatientId = patientId,
                    IntegrationAppointmentId = appointment.AppointmentUid,
                    RequestId = _requestId,
                    IntegrationId = PmsSettings.ID,
                    IntegrationDoctorId = appointment.Clinic.Username,
                    IntegrationLocationId = locationIntegrationId,
                    IntegrationAppointmentTypeId = appointment.Clinic.Slot.SlotType,
                    AppointmentStatus = status,
                    StartDate = startDate,
                    EndDate = endDate,
                    SlotLength = slotLength
                });
            }
        }

        return appointments.ToArray();
    }

    public override AppointmentType[] GetAppointmentTypes()
    {
        // Each call requests the organisation metadata again, and the slot type strings become the
        // appointment types.
        GetOrganisationData(out _, out _, out List<AppointmentType> listOfAppointmentTypes);

        return listOfAppointmentTypes.ToArray();
    }

    /// <summary>
    /// Sends an arrival request under the UpdatePatientRecord action. Unlike the other update
    /// methods, the exception thrown here stores EArrivalResult.PmsInternalError under the 'Status'
    /// key of its Data, and the server's error text is not passed on.
    /// </summary>
    public override void ArrivePatients(string patientId, string appointmentId)
    {
        var updatePatientRequest = _xmlFormatter.GetArriveAppointmentRequestXml(patientId, appointmentId, "UpdatePatientRecord");
        var updatePatientResponse = XmlParser<UpdatePatient>.ParseFromString(_connector.SystmOneSendReceive(updatePatientRequest));

        if (!string.IsNullOrEmpty(updatePatientResponse.Response.ErrorMessage))
        {
            throw new PmsException("SystmOne internal error.")
                { Data = { { "Status", EArrivalResult.PmsInternalError } } };
        }
    }

    /// <summary>
    /// This and the two methods below follow one pattern: build an UpdatePatientRecord request,
    /// send it, and throw a generic PmsException if the reply has an ErrorMessage. On success they
    /// return nothing.
    /// </summary>
    public override void SendDemographicUpdate(string patientId, DemographicsUpdate update)
    {
        var updatePatientRequest = _xmlFormatter.UpdatePatientDemographicsRequestXml(patientId, update,
            "UpdatePatientRecord");

        var updatePatientResponse =
            XmlParser<UpdatePatient>.ParseFromString(_connector.SystmOneSendReceive(updatePatientRequest));

        if (!string.IsNullOrEmpty(updatePatientResponse.Response.ErrorMessage))
        {
            throw new PmsException("SystmOne internal error.");
        }
    }

    public override void SendHealthUpdate(string patientId, HealthUpdate update)
    {
        var updatePatientRequest = _xmlFormatter.UpdatePatientHealthDataRequestXml(patientId, update,
            "UpdatePatientRecord");

        var updatePatientResponse =
            XmlParser<UpdatePatient>.ParseFromString(_connector.SystmOneSendReceive(updatePatientRequest));

        if (!string.IsNullOrEmpty(updatePatientResponse.Response.ErrorMessage))
        {
            throw new PmsException("SystmOne internal error.");
        }
    }

    /// <summary>
    /// Follows the same flow as SendHealthUpdate, but the payload is an array of SnomedData
    /// entries.
    /// </summary>
    public override void SendHealthUpdateV2(string patientId, SnomedData[] update)
    {
        var updatePatientRequest = _xmlFormatter.SendSnomedDataRequestXml(patientId, update, "UpdatePatientRecord");

        var updatePatientResponse =
            XmlParser<UpdatePatient>.ParseFromString(_connector.SystmOneSendReceive(updatePatientRequest));

        if (!string.IsNullOrEmpty(updatePatientResponse.Response.ErrorMessage))
        {
            throw new PmsException("SystmOne internal error.");
        }
    }

    /// <summary>
    /// Requests the organisation metadata and converts it into clinicians, locations and
    /// appointment types. The out lists are created first, so an empty reply yields three empty
    /// lists instead of an exception. A reply with an ErrorMessage throws PmsException.
    /// </summary>
    private void GetOrganisationData(out List<Clinician> listOfDoctors, out List<Location> listOfLocations, out List<AppointmentType> listOfAppointmentTypes)
    {
        listOfDoctors = new List<Clinician>();
        listOfLocations = new List<Location>();
        listOfAppointmentTypes = new List<AppointmentType>();

        var getOrganisationRequest = _xmlFormatter.GetOrganisationRequestXml("GetOrganisationMetaData");

        var organisationResponseString = _connector.SystmOneSendReceive(getOrganisationRequest);

        if (string.IsNullOrEmpty(organisationResponseString))
        {
            return;
        }

        var getOrganisation = XmlParser<OrganisationMetaData>.ParseFromString(organisationResponseString);

        if (!string.IsNullOrEmpty(getOrganisation.Response.ErrorMessage))
        {
            throw new PmsException(getOrganisation.Response.ErrorMessage);
        }

        foreach (DoctorUser user in getOrganisation.Response.User)
        {
            // Only users whose access rights include 'Sees Patients' become clinicians.
            if (!user.AccessRights.Access.Contains("Sees Patients"))
            {
                continue;
            }

            // Blank names become '<NOT SET>'. The doctor id prefers the username and falls back to
            // the national id when the username is empty.
            listOfDoctors.Add(new Clinician
            {
                IntegrationId = PmsSettings.ID,
                Title = user.Title,
                FirstName = string.IsNullOrWhiteSpace(user.FirstName) ? "<NOT SET>" : user.FirstName,
                LastName = string.IsNullOrWhiteSpace(user.Surname) ? "<NOT SET>" : user.Surname,
                IntegrationDoctorId = string.IsNullOrEmpty(user.Username) ? user.NationalId : user.Username
            });
        }

        foreach (Site site in getOrganisation.Response.Site)
        {
            // Empty strings become null. The site name serves as both the name and the id, which
            // GetAllAppointments relies on when matching SiteName. Street joins house number and
            // road with a space when either is present, so a site with only a road gets a leading
            // space.
            listOfLocations.Add(new Location
            {
                IntegrationId = PmsSettings.ID,
                LocationName = string.IsNullOrEmpty(site.Name) ? null : site.Name,
                IntegrationLocationId = string.IsNullOrEmpty(site.Name) ? null : site.Name,
                Phone = string.IsNullOrEmpty(site.Telephone) ? null : site.Telephone,
                Fax = string.IsNullOrEmpty(site.Address?.Fax) ? null : site.Address?.Fax,
                Email = string.IsNullOrEmpty(site.Email) ? null : site.Email,
                PostCode = string.IsNullOrEmpty(site.Address?.Postcode) ? null : site.Address?.Postcode,
                Street = !string.IsNullOrEmpty(site.Address?.HouseNumber) || !string.IsNullOrEmpty(site.Address?.Road) ? site.Address?.HouseNumber + " " + site.Address?.Road : null,
                Town = string.IsNullOrEmpty(site.Address?.Town) ? null : site.Address?.Town,
            });
        }

        // Slot types arrive as bare strings, so each one serves as both the id and the
        // description.
        foreach (string appointmentType in getOrganisation.Response.SlotType)
        {
            listOfAppointmentTypes.Add(new AppointmentType
            {
                IntegrationId = PmsSettings.ID,
                IntegrationAppointmentTypeId = appointmentType,
                IntegrationAppointmentTypeDescription = appointmentType
            });
        }
    }

    /// <summary>
    /// Fetches one patient record, preferring the healthcare number when both numbers are given.
    /// Any failure is caught and returns null, and GetPatients treats null as a record to skip.
    /// Failures include an ErrorMessage reply, a parse error and a missing field such as Sex or
    /// Ethnicity.
    /// </summary>
    private PatientDemographics GetPatient(string healthcareNumber, string pseudoNumber)
    {
        var integrationPatientId = string.Empty;

        if (!string.IsNullOrEmpty(healthcareNumber))
        {
            integrationPatientId = $"{healthcareNumber}:NHS";
        }
        else if (!string.IsNullOrEmpty(pseudoNumber))
        {
            integrationPatientId = $"{pseudoNumber}:PN";
        }

        try
        {
            var getPatientRequest = _xmlFormatter.GetPatientRequestXml(healthcareNumber, pseudoNumber, "GetPatientRecord");
            var getPatientResponse = XmlParser<GetPatientRecord>.ParseFromString(_connector.SystmOneSendReceive(getPatientRequest));

            if (!string.IsNullOrEmpty(getPatientResponse.Response.ErrorMessage))
            {
                throw new Exception(getPatientResponse.Response.ErrorMessage);
            }

            // A case-insensitive 'm' gives '1'; every other value gives '2'.
            var sex = getPatientResponse.Response.Demographics.Sex.ToLower() == "m" ? "1" : "2";

            // Reverses the dash-separated parts, turning 'yyyy-MM-dd' into 'dd/MM/yyyy'.
            var dob = string.Join("/", getPatientResponse.Response.Demographics.DateOfBirth.Split('-').Reverse());

            return new PatientDemographics
            {
                RequestId = _requestId,

                IntegrationId = PmsSettings.ID,
                IntegrationPatientId = integrationPatientId,
                Title = getPatientResponse.Response.Demographics.Title,
                FirstName = getPatientResponse.Response.Demographics.FirstName,
                LastName = getPatientResponse.Response.Demographics.Surname,
                Dob = dob,
                Sex = sex,
                Ethnicity = getPatientResponse.Response.Demographics.Ethnicity.Term,
                HomeNumber = getPatientResponse.Response.Demographics.HomeTelephone,
                WorkNumber = getPatientResponse.Response.Demographics.WorkTelephone,
                MobileNumber = getPatientResponse.Response.Demographics.MobileTelephone,
                Email = getPatientResponse.Response.Demographics.EmailAddress,
                HouseNumber = getPatientResponse.Response.Demographics.Address?.HouseNumber,
                Street = getPatientResponse.Response.Demographics.Address?.Road,
                Town = getPatientResponse.Response.Demographics.Address?.Town,
                County = getPatientResponse.Response.Demographics.Address?.County,
                PostCode = getPatientResponse.Response.Demographics.Address?.Postcode
            };
        }
        catch (Exception)
        {
            return null;
        }

    }
}

/// <summary>
/// This reply shape is shared by all UpdatePatientRecord calls, and the worker checks only
/// Response.ErrorMessage.
/// </summary>
[XmlRoot(ElementName = "ClientIntegrationResponse")]
public class UpdatePatient : SystmOneDataRequestBase
{
    [XmlElement("Response")] public UpdatePatientResponse Response { get; set; }
}

[XmlRoot(ElementName = "Response")]
public class UpdatePatientResponse
{
    [XmlElement("Identity")] public Identity Identity { get; set; }
    [XmlElement("EventUID")] public string EventUid { get; set; }
    [XmlElement("AppointmentUID")] public string AppointmentUid { get; set; }
    [XmlElement("VisitUID")] public string VisitUid { get; set; }
    [XmlElement("TaskUID")] public string TaskUid { get; set; }
    [XmlElement("RecordState")] public string RecordState { get; set; }
    /// <summary>
    /// Any non-empty text here makes the calling update method throw.
    /// </summary>
    [XmlElement("ErrorMessage")] public string ErrorMessage { get; set; }
    [XmlElement("PermanentError")] public string PermanentError { get; set; }
}
