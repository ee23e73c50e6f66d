/*
 * Holds the fields shared by appointment slots, serialized as snake_case JSON. Doctor and location
 * ids default to empty strings, so they serialize as "" rather than null when never set; dates and
 * slot length are plain strings.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class AppointmentSession
{
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }

    [JsonPropertyName("integration_doctor_id")]
    public string IntegrationDoctorId { get; set; } = string.Empty;

    [JsonPropertyName("integration_location_id")]
    public string IntegrationLocationId { get; set; } = string.Empty;

    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }

    [JsonPropertyName("start_date")]
    public string StartDate { get; set; }

    [JsonPropertyName("end_date")]
    public string EndDate { get; set; }

    [JsonPropertyName("slot_length")]
    public string SlotLength { get; set; }
}
