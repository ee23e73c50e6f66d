/*
 * Extends AppointmentSession with one booked appointment's patient, type and status. The SystmOne
 * worker fills the patient id as 'number:NHS' or 'number:PN' and the status as a numeric string,
 * and leaves the descriptions and demographics unset.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

using System.Text.Json.Serialization;

public class AppointmentSlot : AppointmentSession
{
    [JsonPropertyName("integration_appointment_type_id")]
    public string IntegrationAppointmentTypeId { get; set; }

    [JsonPropertyName("integration_appointment_id")]
    public string IntegrationAppointmentId { get; set; }

    [JsonPropertyName("integration_patient_id")]
    public string IntegrationPatientId { get; set; }

    [JsonPropertyName("appointment_description")]
    public string AppointmentDescription { get; set; }

    [JsonPropertyName("appointment_type_description")]
    public string AppointmentTypeDescription { get; set; }

    [JsonPropertyName("appointment_status")]
    public string AppointmentStatus { get; set; }

    [JsonPropertyName("demographics")]
    public PatientDemographics Demographics { get; set; }
}
