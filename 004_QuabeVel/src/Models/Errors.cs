using QuabeVel.Enums;
using System.Text.Json.Serialization;

namespace QuabeVel.Models;

public class MivabexServicesError
{
    [JsonPropertyName("id")]
    public Guid ID { get; set; }
    [JsonPropertyName("serviceId")]
    public Guid ServiceID { get; set; }
    [JsonPropertyName("appointmentSystemId")]
    public string? AppointmentSystemID { get; set; }
    [JsonPropertyName("summary")]
    public string? Summary { get; set; }
    [JsonPropertyName("meta")]
    public string? Meta { get; set; }
    [JsonPropertyName("stack")]
    public string? Stack { get; set; }
    [JsonPropertyName("code")]
    public EErrorCodes Code { get; set; }
    [JsonPropertyName("expiry")]
    public DateTime Expiry { get; set; }
    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }
    [JsonPropertyName("resolved")]
    public bool Resolved { get; set; }
    [JsonPropertyName("resolvedAt")]
    public DateTime ResolvedAt { get; set; }
    [JsonPropertyName("severity")]
    public EErrorSeverity Severity { get; set; }

    public MivabexServicesError(Guid id, Guid serviceId, string? summary, string? stack, EErrorCodes code, DateTime expiry, string? meta = null, string? appointmentSystemID = null)
    {
        ID = id;
        ServiceID = serviceId;
        Summary = summary;
        Stack = stack;
        Code = code;
        Expiry = expiry;
        CreatedAt = DateTime.UtcNow;
        if (!string.IsNullOrEmpty(meta))
        {
            Meta = meta;
        }
        if (!string.IsNullOrEmpty(appointmentSystemID))
        {
            AppointmentSystemID = appointmentSystemID;
        }
        // Check for low severity
        var codeValue = (int)code;
        if (new[] {
            30,
            31
            }.Contains(codeValue))
        {
            Severity = EErrorSeverity.Low;
        }
        // Check for medium severity
        if (new[] {
            200,
            40,
            41,
            59,
            69,
            70,
            }.Contains(codeValue))
        {
            Severity = EErrorSeverity.Medium;
        }
        // Check for high severity
        if (new[] {
            1,
            2,
            20,
            21,
            50,
            51,
            52,
            53,
            60,
            61,
            62,
            63,
            100,
            101,
            110,
            120,
            121,
            201,
            202,
            203,
            210,
            211,
            212,
            300,
            }.Contains(codeValue))
        {
            Severity = EErrorSeverity.High;
        }
    }
}

public sealed class ResolvedError
{
    public EErrorCodes Code { get; set; }
    public Guid ServiceID { get; set; }
}
