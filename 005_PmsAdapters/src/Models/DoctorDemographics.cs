/*
 * Adds clinician fields to the shared Demographics base for JSON, including request, doctor,
 * location and profession ids. Every added field is a string, so pager number, waiting time and
 * status pass through without parsing.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class DoctorDemographics : Demographics
{
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }
    [JsonPropertyName("integration_doctor_id")]
    public string IntegrationDoctorId { get; set; }
    [JsonPropertyName("integration_location_id")]
    public string IntegrationLocationId { get; set; }
    [JsonPropertyName("pager_number")]
    public string PagerNumber { get; set; }
    [JsonPropertyName("appointments_status")]
    public string AppointmentsStatus { get; set; }
    [JsonPropertyName("waiting_time")]
    public string WaitingTime { get; set; }
    [JsonPropertyName("integration_profession_id")]
    public string IntegrationProfessionId { get; set; }
}
