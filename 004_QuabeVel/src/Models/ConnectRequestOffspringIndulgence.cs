/*
 * Data shapes for messages exchanged as JSON: a reply wrapper pairing an OffspringIndulgence
 * header with an untyped request, and a RequestObject holding requests and integrations. Request
 * gathers every field any request may carry, all optional, while RequestIntegration carries
 * connection settings for one integration and RequestLocationDetails gives a days_ahead value per
 * integration location. Every property maps to an explicit JSON key, so renaming a C# property
 * does not change the wire format.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using PmsAdapters.Models;
using Shared.Core;

namespace QuabeVel.Models;
public class ConnectRequestOffspringIndulgence {
    [JsonPropertyName("offspringIndulgence")]
    public OffspringIndulgence? OffspringIndulgence { get; set; }
    [JsonPropertyName("request")]
    public object? Request { get; set; }
}

/// <summary>
/// The header of a reply to Connect: which request it answers, as what, and the error log.
/// </summary>
public class OffspringIndulgence
{
    [JsonPropertyName("requestId")]
    public string? RequestId { get; set; }
    [JsonPropertyName("requestType")]
    public string? RequestType { get; set; }
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
    [JsonPropertyName("errorLog")]
    public MivabexServicesError[]? ErrorLog { get; set; }
}

public class RequestObject
{
    [JsonPropertyName("request")]
    public Request[]? Requests { get; set; }
    [JsonPropertyName("integrations")]
    public RequestIntegration[]? Integrations { get; set; }

    /// <summary>
    /// Serializes with default options, so the output uses the JsonPropertyName keys and includes
    /// nulls, e.g. {"request":null,"integrations":null} for an empty object.
    /// </summary>
    public override string ToString()
    {
        return JsonSerializer.Serialize(this);
    }
}

/// <summary>
/// Every reference field is nullable, while Days and DaysAhead are ints that read as 0 when their
/// keys are missing; DaysAhead here is separate from the days_ahead inside each
/// RequestLocationDetails.
/// </summary>
public class Request
{
    [JsonPropertyName("type")]
    public string? Type { get; set; }
    [JsonPropertyName("request_id")]
    public string? RequestID { get; set; }
    [JsonPropertyName("integration_id")]
    public string[]? IntegrationIds { get; set; }
    [JsonPropertyName("location_details")]
    public RequestLocationDetails[]? LocationDetails { get; set; }
    [JsonPropertyName("days")]
    public int Days { get; set; }
    [JsonPropertyName("ts_id")]
    public string? Tsid { get; set; }
    [JsonPropertyName("dob")]
    public string? Dob { get; set; }
    [JsonPropertyName("integration_appointment_id")]
    public string? IntegrationAppointmentId { get; set; }
    [JsonPropertyName("integration_patient_id")]
    public string? IntegrationPatientId { get; set; }

    [JsonPropertyName("callHome")]
    public CallHome? CallHome { get; set; }

    [JsonPropertyName("patientId")]
    public string? PatientId { get; set; }

    [JsonPropertyName("demographics")]
    public DemographicsUpdate? Demographics { get; set; }

    [JsonPropertyName("ct_answers")]
    public HealthUpdate? CtAnswers { get; set; }

    [JsonPropertyName("days_ahead")]
    public int DaysAhead { get; set; }
    [JsonPropertyName("integration_location_id")]
    public string? IntegrationLocationId { get; set; }

    [JsonPropertyName("ids")]
    public string[]? Ids { get; set; }

    /// <summary>
    /// Left untyped like ConnectRequestOffspringIndulgence.Request, so incoming data arrives as a
    /// JsonElement for the caller to interpret.
    /// </summary>
    [JsonPropertyName("data")]
    public object? Data { get; set; }

    [JsonPropertyName("patientName")]
    public string? PatientName { get; set; }

    [JsonPropertyName("clinicianName")]
    public string? ClinicianName { get; set; }

    [JsonPropertyName("roomName")]
    public string? RoomName { get; set; }

    [JsonPropertyName("deviceNames")]
    public string[]? DeviceNames { get; set; }

    [JsonPropertyName("snomedData")]
    public SnomedData[]? SnomedData { get; set; }
}
public class RequestIntegration
{
    [JsonPropertyName("_id")]
    public string? ID { get; set; }
    [JsonPropertyName("type")]
    public string? Type { get; set; }
    [JsonPropertyName("name")]
    public string? Name { get; set; }
    [JsonPropertyName("provider")]
    public string? Provider { get; set; }
    /// <summary>
    /// Read and written through JsonBooleanConverter, whereas the other two bool fields use the
    /// default handling, which accepts only JSON true or false.
    /// </summary>
    [JsonPropertyName("cancelMissingFutureAppointments")]
    [JsonConverter(typeof(JsonBooleanConverter))]
    public bool CancelMissingFutureAppointments { get; set; }
    [JsonPropertyName("username")]
    public string? Username { get; set; }
    [JsonPropertyName("password")]
    public string? Password { get; set; }
    [JsonPropertyName("ipAddress")]
    public string? IpAddress { get; set; }
    [JsonPropertyName("uci")]
    public string? Uci { get; set; }
    [JsonPropertyName("volumeGroup")]
    public string? VolumeGroup { get; set; }
    [JsonPropertyName("database")]
    public string? Database { get; set; }
    [JsonPropertyName("supplierId")]
    public string? SupplierId { get; set; }
    [JsonPropertyName("apikey")]
    public string? ApiKey { get; set; }
    [JsonPropertyName("deviceid")]
    public string? DeviceID { get; set; }
    [JsonPropertyName("fileBackAsComment")]
    public bool FileBackAsComment { get; set; }
    [JsonPropertyName("filterOutVirtualAppointments")]
    public bool FilterOutVirtualAppointments { get; set; }
    [JsonPropertyName("cid")]
    public string? Cid { get; set; }
    [JsonPropertyName("tsid")]
    public string? TSID { get; set; }
}
/// <summary>
/// One location entry of a request: which integration and location it names and how many days ahead
/// apply; a missing days_ahead gives 0.
/// </summary>
public class RequestLocationDetails
{
    [JsonPropertyName("days_ahead")]
    public int DaysAhead { get; set; }
    [JsonPropertyName("integration_location_id")]
    public string? IntegrationLocationID { get; set; }
    [JsonPropertyName("integration_id")]
    public string? IntegrationID { get; set; }
} 
