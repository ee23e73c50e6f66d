/*
 * Abstract base for adapters that keeps the settings passed to its constructor and reports their
 * provider value. It gives subclasses a helper that turns an XML string into a typed object. Every
 * data operation is left abstract for a concrete adapter to implement: arrivals, demographic and
 * health updates, and lookups of appointment types, clinicians, locations, patients and
 * appointments.
 */
using PmsAdapters.Contracts;
using PmsAdapters.Models;

namespace PmsAdapters
{
    public abstract class PmsWorker : IPmsWorker
    {
        protected readonly PmsSettings PmsSettings;
        /// <summary>
        /// Reads through to the settings on each access, so it reflects whatever PmsProvider holds
        /// at that moment.
        /// </summary>
        public string Provider => PmsSettings.PmsProvider;

        public PmsWorker(PmsSettings settings)
        {
            PmsSettings = settings;
        }

        /// <summary>
        /// Builds a new XmlSerializer for T on each call and reads the whole string. Malformed XML
        /// makes Deserialize throw instead of returning a partial object.
        /// </summary>
        protected T ParseXmlFromString<T>(string xmlString)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            T result;

            using (var reader = new StringReader(xmlString))
            {
                result = (T)xmlSerializer.Deserialize(reader)!;
            }

            return result;
        }

        public abstract void ArrivePatients(string patientId, string appointmentId);
        public abstract void SendDemographicUpdate(string patientId, DemographicsUpdate update);
        public abstract void SendHealthUpdate(string patientId, HealthUpdate update);
        public abstract void SendHealthUpdateV2(string patientId, SnomedData[] update);
        public abstract AppointmentType[] GetAppointmentTypes();
        public abstract Clinician[] GetClinicians(string[] ids);
        public abstract Location[] GetLocations(string[] ids);
        public abstract PatientDemographics[] GetPatients(string[] ids);
        public abstract AppointmentSlot[] GetAllAppointments();
    }
}
