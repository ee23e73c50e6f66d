/*
 * Adapts an EMIS Web connector to the PmsWorker contract. Each query asks the connector for XML
 * (booked patients, arrived patients or organisation data) and parses it into typed models. It
 * then maps the entries to the shared patient, clinician, location, appointment and
 * appointment-type records, stamped with the settings ID and, for most records, the request ID.
 * Write-back methods turn updates into XML through EmisXmlParser and file it against a patient
 * with the connector's FileRecord call. Every connector call reuses the session ID given at
 * construction, and the constructor already makes one organisation call to find the user the
 * parser needs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using PmsAdapters.Models;

namespace PmsAdapters.EmisWeb;

public sealed class EmisWebWorker : PmsWorker
{
    /// <summary>
    /// The only source of data and the only target for write-backs; it is assigned from the dynamic
    /// constructor argument, so the conversion to IEmisWebConnector happens at run time.
    /// </summary>
    private readonly IEmisWebConnector? _emisConnector;
    /// <summary>
    /// Passed as the first argument of every connector call.
    /// </summary>
    private readonly string _sessionId;
    /// <summary>
    /// Copied onto patient, location, appointment and appointment-type records; clinicians from
    /// GetClinicians do not carry it.
    /// </summary>
    private readonly string _requestId;
    /// <summary>
    /// Built in the constructor from the values GetMivabexUser returns, and used by the three Send
    /// methods to turn updates into XML.
    /// </summary>
    private readonly EmisXmlParser _xmlParser;

    /// <summary>
    /// Throws ArgumentNullException named "ID" when settings, its ID or sessionId is null;
    /// requestId and connector are not checked. The assignments must come before the parser is
    /// built, because GetMivabexUser already uses the connector and session ID to fetch
    /// organisation data.
    /// </summary>
    public EmisWebWorker(EmisWebSettings settings, string sessionId, string requestId, dynamic connector)
        : base(settings)
    {
        if (settings?.ID == null || sessionId == null)
        {
            throw new ArgumentNullException("ID");
        }

        _emisConnector = connector;
        _sessionId = sessionId;
        _requestId = requestId;
        _xmlParser = new EmisXmlParser(GetMivabexUser());
    }

    public override PatientDemographics[] GetPatients(string[] ids)
    {
        var patients = new List<PatientDemographics>();
        // An empty or null reply yields an empty array rather than an error.
        var bookedXml = _emisConnector.GetBookedPatients(_sessionId, 1440, 60);
        if (string.IsNullOrEmpty(bookedXml))
        {
            return Array.Empty<PatientDemographics>();
        }

        var bookedPatients = XmlParser<BookedPatients>.ParseFromString(bookedXml);
        foreach (var booking in bookedPatients.BookedList.Booked)
        {
            // Bookings without a patient are skipped; patientIdString is null then, because the
            // null-conditional short-circuits before ToString.
            var patientIdString = booking.Patient?.DBID.ToString();
            if (string.IsNullOrEmpty(patientIdString) || booking.Patient == null)
            {
                continue;
            }

            var patient = new PatientDemographics
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationPatientId = patientIdString,
                Title = booking.Patient.Title,
                FirstName = booking.Patient.FirstNames,
                LastName = booking.Patient.FamilyName,
                Dob = booking.Patient.DateOfBirth,
                Sex = booking.Patient.Sex,
                MobileNumber = booking.Patient.Mobile,
                HomeNumber = booking.Patient.HomeTelephone,
                WorkNumber = booking.Patient.WorkTelephone,
                Email = booking.Patient.Email,
                HouseNumber = booking.Patient.Address?.HouseNameFlat ?? string.Empty,
                Street = booking.Patient.Address?.Street ?? string.Empty,
                Village = booking.Patient.Address?.Village ?? string.Empty,
                Town = booking.Patient.Address?.Town ?? string.Empty,
                County = booking.Patient.Address?.County ?? string.Empty,
                PostCode = booking.Patient.Address?.PostCode ?? string.Empty,
                InsuranceNo = booking.Patient.NhsNumber
            };

            // An empty id array means no filter, so every booked patient is returned. A patient
            // with several bookings appears once.
            if ((ids.Length == 0 || ids.Contains(patientIdString)) && !patients.Any(added => added.IntegrationPatientId == patientIdString))
            {
                patients.Add(patient);
            }
        }

        return patients.ToArray();
    }

    public override Clinician[] GetClinicians(string[] ids)
    {
        var clinicians = new List<Clinician>();
        // Clinicians are found only through session holders attached to bookings, so one with no
        // booking in this reply is not returned; the first numeric argument here is 4320, where
        // the other booked-patient calls pass 1440.
        var bookedXml = _emisConnector.GetBookedPatients(_sessionId, 4320, 60);
        if (string.IsNullOrEmpty(bookedXml))
        {
            return Array.Empty<Clinician>();
        }

        // The parse result and its booked list are null-guarded here, so a reply without a booked
        // list gives an empty array.
        var bookedPatients = ParseXmlFromString<BookedPatients>(bookedXml);
        var addedIds = new List<string>();
        foreach (var booked in bookedPatients?.BookedList?.Booked ?? new List<Booked>())
        {
            // A booking whose appointment has no session holder, or whose holder DBID is 0, is
            // skipped.
            if (booked?.Appointment?.SessionHolder?.DBID is not { } holderId || holderId == 0)
            {
                continue;
            }

            // Holder details come from the reply's separate session holder list, matched by DBID;
            // a booking pointing at a holder missing from that list is skipped.
            var holder = bookedPatients.SessionHolderList.SessionHolder.Find(holder => holder.DBID == booked.Appointment!.SessionHolder!.DBID);
            if (holder == null)
            {
                continue;
            }

            var doctorId = holder.DBID.ToString();
            // addedIds only grows when a clinician passes the id filter, so it matches exactly
            // what has been returned, and each doctor appears at most once.
            if (addedIds.Exists(id => id == doctorId))
            {
                continue;
            }

            // Blank or whitespace names become the literal "<NOT SET>", so a clinician record
            // never carries an empty first or last name.
            var clinician = new Clinician
            {
                IntegrationId = PmsSettings.ID,
                IntegrationDoctorId = doctorId,
                Title = holder.Title,
                FirstName = string.IsNullOrWhiteSpace(holder.FirstNames)
                    ? "<NOT SET>"
                    : holder.FirstNames,
                LastName = string.IsNullOrWhiteSpace(holder.LastName)
                    ? "<NOT SET>"
                    : holder.LastName,
                WaitingTime = holder.WaitingTime.ToString()
            };

            if (ids.Length == 0 || ids.Contains(doctorId))
            {
                clinicians.Add(clinician);
                addedIds.Add(doctorId);
            }
        }

        return clinicians.ToArray();
    }

    public override Location[] GetLocations(string[] ids)
    {
        var locations = new List<Location>();
        // Locations come from two sources: each organisation in this reply, and each location type
        // whose DBID matches a site ID seen on a booked appointment.
        var orgXml = _emisConnector.GetOrganisation(_sessionId);
        if (string.IsNullOrEmpty(orgXml))
        {
            return Array.Empty<Location>();
        }

        // This adds a booked-patient connector call on top of the organisation call above.
        var appointmentSlots = GetBookedAppointments();
        string[] locationIds = Array.Empty<string>();
        if (appointmentSlots != null)
        {
            // Site IDs are the AppointmentSite values of booked appointments, deduplicated, and
            // are compared as strings against location type DBIDs below.
            locationIds = appointmentSlots.Select(appt => appt.IntegrationLocationId).Distinct().ToArray();
        }

        var orginfo = XmlParser<OrganisationInformation>.ParseFromString(orgXml);
        foreach (var org in orginfo.OrganisationList.Organisation)
        {

            var location = new Location
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationLocationId = org.DBID.ToString(),
                LocationName = org.LocationName,
                Email = org.Email,
                Phone = org.Telephone1,
                Street = org.Address.HouseNameFlat,
                Street2 = org.Address.Street,
                Town = org.Address.Town,
                PostCode = org.Address.PostCode,
                County = org.Address.County
            };
            locations.Add(location);
        }

        foreach (string locationId in locationIds)
        {
            // Example: a booked appointment with AppointmentSite "12" adds a location for the
            // location type whose DBID prints as "12", named by its Description; a site ID with no
            // matching type adds nothing.
            var loc = orginfo.LocationTypeList.LocationType.FirstOrDefault(loc => loc.DBID.ToString() == locationId);
            if (loc == null)
            {
                continue;
            }

            var location = new Location
            {
                IntegrationId = PmsSettings.ID,
                RequestId = _requestId,
                IntegrationLocationId = loc.DBID.ToString(),
                LocationName = loc.Description
            };
            locations.Add(location);
        }

        // The filter runs after both passes, so it covers organisation and location-type entries
        // alike; an empty id array returns everything.
        return ids.Length == 0
            ? locations.ToArray()
            : locations.Where(l => ids.Contains(l.IntegrationLocationId)).ToArray();
    }

    public override AppointmentSlot[] GetAllAppointments()
    {
        var results = new List<AppointmentSlot>();
        // Booked appointments come first, stamped with status "1", then arrived ones stamped "2";
        // the two lists are joined without merging.
        var bookedAppts = GetBookedAppointments();
        if (bookedAppts != null)
        {
            results.AddRange(bookedAppts);
        }
        var arrivedAppts = GetArrivedAppointments();
        if (arrivedAppts != null)
        {
            results.AddRange(arrivedAppts);
        }
        return results.ToArray();
    }

    public override AppointmentType[] GetAppointmentTypes()
    {
        // Appointment types are taken from the organisation's location type list; the location and
        // user lists built alongside are discarded.
        GetOrganisationData(out _, out var surgeryAppointmentTypes, out _);
        return surgeryAppointmentTypes.ToArray();
    }

    public override void ArrivePatients(string patientId, string appointmentId)
    {
        // Convert.ToInt32 throws FormatException when appointmentId is not a whole number, before
        // anything reaches the connector.
        _emisConnector.SetAppointmentStatus(_sessionId, Convert.ToInt32(appointmentId), 1);
    }

    /// <summary>
    /// SendDemographicUpdate and SendHealthUpdate pass FileBackAsComment to the parser;
    /// SendHealthUpdateV2 does not. All three file the resulting XML through the same FileRecord
    /// call.
    /// </summary>
    public override void SendDemographicUpdate(string patientId, DemographicsUpdate update)
    {
        var xml = _xmlParser.ParseDemographicsToXml(patientId, update, PmsSettings.FileBackAsComment);
        _emisConnector.FileRecord(_sessionId, "PASS", patientId, xml, "");
    }
    public override void SendHealthUpdate(string patientId, HealthUpdate update)
    {
        var xml = _xmlParser.ParseCtQuestionsToXml(patientId, update, PmsSettings.FileBackAsComment);
        _emisConnector.FileRecord(_sessionId, "PASS", patientId, xml, "");
    }
    public override void SendHealthUpdateV2(string patientId, SnomedData[] data)
    {
        var xml = _xmlParser.ParseSnomedDataToXml(patientId, data);
        _emisConnector.FileRecord(_sessionId, "PASS", patientId, xml, "");
    }

    private AppointmentSlot[]? GetBookedAppointments()
    {
        var res = _emisConnector.GetBookedPatients(_sessionId, 1440, 60);
        if (string.IsNullOrEmpty(res))
        {
            return Array.Empty<AppointmentSlot>();
        }

        var response = XmlParser<BookedPatients>.ParseFromString(res);
        // Booked appointments are stamped with status 1.
        var appointmentSlots = MapAppointments(response, 1);
        return appointmentSlots.ToArray();
    }

    private AppointmentSlot[]? GetArrivedAppointments()
    {
        var appointmentList = new List<AppointmentSlot>();
        var orgXml = _emisConnector.GetOrganisation(_sessionId);
        if (string.IsNullOrEmpty(orgXml))
        {
            return Array.Empty<AppointmentSlot>();
        }

        var orgInfo = XmlParser<OrganisationInformation>.ParseFromString(orgXml);

        // Arrivals are requested per organisation: one GetArrived call for each organisation DBID,
        // and empty replies are skipped so one site with no data does not stop the rest.
        var locationIds = orgInfo.OrganisationList.Organisation.Select(org => org.DBID).ToArray();
        foreach (var id in locationIds)
        {
            var res = _emisConnector.GetArrived(_sessionId, 1440, 60, Convert.ToInt32(id));
            if (string.IsNullOrEmpty(res))
            {
                continue;
            }

            var response = XmlParser<BookedPatients>.ParseFromString(res);
            // Arrived appointments are mapped with status 2 and appended in organisation order.
            appointmentList.AddRange(MapAppointments(response, 2));
        }

        return appointmentList.ToArray();
    }

    /// <summary>
    /// Turns each booking into an AppointmentSlot with the patient's demographics attached.
    /// Bookings with no patient, or whose session holder is not in the reply's holder list, are
    /// dropped. appointmentStatus is only stringified into the slot.
    /// </summary>
    private List<AppointmentSlot> MapAppointments(IBookedPatients parsedAppointmentList, int appointmentStatus)
    {
        var appointmentSlots = new List<AppointmentSlot>();
        var sessionHolders = parsedAppointmentList.SessionHolderList;
        foreach (var booking in parsedAppointmentList.BookedList.Booked)
        {
            var patientIdString = booking.Patient?.DBID.ToString();
            if (string.IsNullOrEmpty(patientIdString) || booking.Patient == null)
            {
                continue;
            }

            var holder = sessionHolders.SessionHolder.Find(holder =>
                holder.DBID == booking?.Appointment?.SessionHolder?.DBID);
            if (holder == null)
            {
                continue;
            }

            // The booking's site field is used directly as the location ID; the appointment type
            // ID and description fall back to empty when the slot type is missing.
            var appointmentSlot = new AppointmentSlot
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationAppointmentId = booking.Appointment.ID.DBID.ToString(),
                IntegrationPatientId = patientIdString,
                IntegrationDoctorId = holder.DBID.ToString(),
                IntegrationLocationId = booking.Appointment.AppointmentSite,
                AppointmentDescription = booking.Appointment.AppointmentName,
                IntegrationAppointmentTypeId = booking.Appointment.SlotType?.ID.ToString() ?? string.Empty,
                AppointmentTypeDescription = booking.Appointment.SlotType?.Description ?? string.Empty,
                AppointmentStatus = appointmentStatus.ToString()
            };
            // Start, end and slot length are set only when both date and time are present;
            // otherwise they keep their defaults.
            if (!string.IsNullOrEmpty(booking.Appointment.Time) && !string.IsNullOrEmpty(booking.Appointment.Date))
            {
                // ParseExact accepts only "dd/MM/yyyy HH:mm" and throws FormatException on
                // anything else, which aborts the whole mapping.
                var appDateTime = DateTime.ParseExact(booking.Appointment.Date + " " + booking.Appointment.Time, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                appointmentSlot.StartDate = appDateTime.ToString("yyyy-MM-dd") + "T" + appDateTime.ToString("HH:mm:ss");
                // The end is always the start plus five minutes, whatever the real length: a 09:30
                // start gives an end of 09:35:00 and SlotLength "5", while a 23:58 start rolls the
                // end onto the next day at 00:03:00.
                var end = appDateTime.AddMinutes(5);
                appointmentSlot.EndDate = end.ToString("yyyy-MM-dd") + "T" + end.ToString("HH:mm:ss");
                appointmentSlot.SlotLength = "5";
            }

            // Same mapping as GetPatients, except that a null NHS number becomes an empty string
            // here.
            var demographics = new PatientDemographics
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationPatientId = patientIdString,
                Title = booking.Patient.Title,
                FirstName = booking.Patient.FirstNames,
                LastName = booking.Patient.FamilyName,
                Dob = booking.Patient.DateOfBirth,
                Sex = booking.Patient.Sex,
                MobileNumber = booking.Patient.Mobile,
                HomeNumber = booking.Patient.HomeTelephone,
                WorkNumber = booking.Patient.WorkTelephone,
                Email = booking.Patient.Email,
                HouseNumber = booking.Patient.Address?.HouseNameFlat ?? string.Empty,
                Street = booking.Patient.Address?.Street ?? string.Empty,
                Village = booking.Patient.Address?.Village ?? string.Empty,
                Town = booking.Patient.Address?.Town ?? string.Empty,
                County = booking.Patient.Address?.County ?? string.Empty,
                PostCode = booking.Patient.Address?.PostCode ?? string.Empty,
                InsuranceNo = booking.Patient.NhsNumber ?? string.Empty
            };
            
            appointmentSlot.Demographics = demographics;
            appointmentSlots.Add(appointmentSlot);
        }

        return appointmentSlots;
    }

    /// <summary>
    /// Builds locations, appointment types and clinician demographics from one organisation reply.
    /// All three out lists are created first, so on an empty reply callers get empty lists, not
    /// null.
    /// </summary>
    private void GetOrganisationData(out List<Location> surgeryLocations, 
        out List<AppointmentType> surgeryAppointmentTypes, out List<DoctorDemographics> userList)
    {
        surgeryLocations = new List<Location>();
        surgeryAppointmentTypes = new List<AppointmentType>();
        userList = new List<DoctorDemographics>();

        var orgXml = _emisConnector.GetOrganisation(_sessionId);
        if (string.IsNullOrEmpty(orgXml))
        {
            return;
        }

        var orgInfo = XmlParser<OrganisationInformation>.ParseFromString(orgXml);
            
        var locationTypes = orgInfo.LocationTypeList.LocationType.ToList();
        foreach (var location in orgInfo.OrganisationList.Organisation)
        {
            // Unlike GetLocations, this mapping also copies the fax number.
            var surgeryLocation = new Location
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationLocationId = location.DBID.ToString(),
                LocationName = location.LocationName,
                Email = location.Email,
                Fax = location.Fax,
                Phone = location.Telephone1,
                Street = location.Address.HouseNameFlat,
                Street2 = location.Address.Street,
                Town = location.Address.Town,
                PostCode = location.Address.PostCode,
                County = location.Address.County
            };
            surgeryLocations.Add(surgeryLocation);
        }
        foreach (var locationType in locationTypes)
        {
            // Each location type becomes an appointment type, with its DBID as ID and its
            // Description as text.
            var appointmentType = new AppointmentType
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationAppointmentTypeId = locationType.DBID.ToString(),
                IntegrationAppointmentTypeDescription = locationType.Description
            };
            surgeryAppointmentTypes.Add(appointmentType);
        }

        foreach (var user in orgInfo.UserList.User)
        {
            var doctor = new DoctorDemographics
            {
                RequestId = _requestId,
                IntegrationId = PmsSettings.ID,
                IntegrationDoctorId = user.DBID.ToString(),
                FirstName = user.FirstNames,
                LastName = user.LastName,
                Title = user.Title,
                WaitingTime = user.WaitingTime.ToString()
            };
            userList.Add(doctor);
        }
    }

    /// <summary>
    /// Returns the DBID and GUID of each user whose first name is "api" in any letter case, as a
    /// flat array of pairs.
    /// </summary>
    private string[] GetMivabexUser()
    {
        var user = new List<string>();
        var org = _emisConnector.GetOrganisation(_sessionId);
        if (!string.IsNullOrEmpty(org))
        {
            var xmlDocument = new XmlDocument();
            // LoadXml throws XmlException on malformed XML; a User element lacking a FirstNames,
            // DBID or GUID child makes the indexer return null, and the InnerText access then
            // throws.
            xmlDocument.LoadXml(org);
            foreach (XmlElement element in xmlDocument.GetElementsByTagName("User"))
            {
                if (element["FirstNames"]!.InnerText.ToLower().Equals("api"))
                {
                    user.Add(element["DBID"]!.InnerText);
                    user.Add(element["GUID"]!.InnerText);
                }
            }
        }

        // With no match, a placeholder of "0" and a newly generated GUID is used, so the GUID
        // differs for each worker constructed.
        if (user.Count < 2)
        {
            user.Add("0");
            user.Add(Guid.NewGuid().ToString());
        }

        return user.ToArray();
    }
}
