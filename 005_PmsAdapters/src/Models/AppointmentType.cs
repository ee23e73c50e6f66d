/*
 * Describes one appointment type for JSON output; the SystmOne worker sets the id and the
 * description to the same slot type string.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class AppointmentType
{
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }

    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }

    [JsonPropertyName("integration_appointment_type_id")]
    public string IntegrationAppointmentTypeId { get; set; }

    [JsonPropertyName("integration_appointment_type_description")]
    public string IntegrationAppointmentTypeDescription { get; set; }
}
