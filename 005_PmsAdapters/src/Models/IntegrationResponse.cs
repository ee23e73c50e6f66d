/*
 * JSON replies for update requests. IntegrationResponse gives one request's outcome as a boolean
 * Status, a numeric Reason and free-text Details. RequestNotSupportedResponse names a request type
 * with a description, and both carry a request_id.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

/// <summary>
/// The outcome of one update request (arrival or file back) as Connect receives it.
/// </summary>
public class IntegrationResponse
{
    [JsonPropertyName("type")]
    public string Type { get; set; }
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }
    [JsonPropertyName("status")]
    public bool Status { get; set; }
    /// <summary>
    /// Reason is a number, not text; any wording goes in Details.
    /// </summary>
    [JsonPropertyName("reason")]
    public int Reason { get; set; }
    [JsonPropertyName("details")]
    public string Details { get; set; }
    [JsonPropertyName("integration_patient_id")]
    public string IntegrationPatientId { get; set; }
    [JsonPropertyName("integration_appointment_id")]
    public string IntegrationAppointmentId { get; set; }
}

public class RequestNotSupportedResponse
{
    [JsonPropertyName("request_type")]
    public string RequestType { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }
}
