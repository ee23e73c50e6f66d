/*
 * JSON shape of one clinician with snake_case names; every field is text, so WaitingTime, a whole
 * number on the EMIS User, travels here as a string.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class Clinician
{
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }
    [JsonPropertyName("integration_doctor_id")]
    public string IntegrationDoctorId { get; set; }
    [JsonPropertyName("title")]
    public string Title { get; set; }
    [JsonPropertyName("first_name")]
    public string FirstName { get; set; }
    [JsonPropertyName("last_name")]
    public string LastName { get; set; }
    [JsonPropertyName("waiting_time")]
    public string WaitingTime { get; set; }
}
