/*
 * Declares what a provider adapter offers: marking patients arrived, sending demographic and
 * health updates, and fetching appointment types, clinicians, locations, patients and
 * appointments, plus its provider name.
 */
using PmsAdapters.Models;

namespace PmsAdapters.Contracts;

public interface IPmsWorker
{
    void ArrivePatients(string patientId, string appointmentId);
    void SendDemographicUpdate(string patientId, DemographicsUpdate update);
    void SendHealthUpdate(string patientId, HealthUpdate update);
    void SendHealthUpdateV2(string patientId, SnomedData[] update);
    AppointmentType[] GetAppointmentTypes();
    Clinician[] GetClinicians(string[] ids);
    Location[] GetLocations(string[] ids);
    PatientDemographics[] GetPatients(string[] ids);
    AppointmentSlot[] GetAllAppointments();
    string Provider { get; }
}
