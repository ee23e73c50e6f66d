/*
 * Error record holding a service ID, code, expiry and optional details; its constructor stamps the
 * creation time in UTC and derives Severity from the code by membership in three fixed lists.
 * Resolved and ResolvedAt are left for other code to set, and ResolvedError pairs a code with a
 * service ID.
 */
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
    /// <summary>
    /// Whatever the caller passes; the constructor does no check against CreatedAt.
    /// </summary>
    [JsonPropertyName("expiry")]
    public DateTime Expiry { get; set; }
    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }
    [JsonPropertyName("resolved")]
    public bool Resolved { get; set; }
    /// <summary>
    /// Keeps DateTime's default value until something marks the error resolved.
    /// </summary>
    [JsonPropertyName("resolvedAt")]
    public DateTime ResolvedAt { get; set; }
    [JsonPropertyName("severity")]
    public EErrorSeverity Severity { get; set; }

    /// <summary>
    /// meta and appointmentSystemID are optional and copied only when non-empty, so an empty string
    /// leaves the property null rather than empty.
    /// </summary>
    public MivabexServicesError(Guid id, Guid serviceId, string? summary, string? stack, EErrorCodes code, DateTime expiry, string? meta = null, string? appointmentSystemID = null)
    {
        ID = id;
        ServiceID = serviceId;
        Summary = summary;
        Stack = stack;
        Code = code;
        Expiry = expiry;
        // Stamped from the clock rather than passed in, so CreatedAt is the moment this object was
        // built.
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
        if (new[] {
            EErrorCodes.JsonParseFailed,
            EErrorCodes.XmlParseFailed
            }.Contains(code))
        {
            Severity = EErrorSeverity.Low;
        }
        // Check for medium severity
        if (new[] {
            EErrorCodes.PmsUnknownError,
            EErrorCodes.ComPortNotFound,
            EErrorCodes.ComPortAccessDenied,
            EErrorCodes.TcpServerUnknownException,
            EErrorCodes.UdpServerUnknownException,
            EErrorCodes.CallListenerInitialisationFailed,
            }.Contains(code))
        {
            Severity = EErrorSeverity.Medium;
        }
        // Check for high severity
        if (new[] {
            EErrorCodes.MivabexServiceSelectionFailed,
            EErrorCodes.PmsWorkerSelectionFailed,
            EErrorCodes.ApplicationSettingsMissing,
            EErrorCodes.InvalidSettingsFile,
            EErrorCodes.TcpServerNotFound,
            EErrorCodes.TcpServerInitialisationFailed,
            EErrorCodes.TcpServerAccessDenied,
            EErrorCodes.TcpServerClosed,
            EErrorCodes.UdpServerNotFound,
            EErrorCodes.UdpServerInitialisationFailed,
            EErrorCodes.UdpServerAccessDenied,
            EErrorCodes.UdpServerClosed,
            EErrorCodes.ConnectCloudUnavailable,
            EErrorCodes.ConnectCloudUnauthorised,
            EErrorCodes.ConnectCloudInvalidResponse,
            EErrorCodes.ConnectCloudIntegrationSettingsMismatch,
            EErrorCodes.ConnectCloudIntegrationSettingsParseFail,
            EErrorCodes.PmsConnectionFailed,
            EErrorCodes.PmsAuthenticationFailed,
            EErrorCodes.PmsTechnicalError,
            EErrorCodes.PmsArrivalRequestFailed,
            EErrorCodes.PmsPatientFilebackRequestFailed,
            EErrorCodes.PmsDataRequestFailed,
            EErrorCodes.AdminCloudUnavailable,
            }.Contains(code))
        {
            // The three lists share no code, so at most one assignment runs: ComPortNotFound, for
            // example, matches only the medium list. A code in none of them leaves Severity at the
            // enum's default value.
            Severity = EErrorSeverity.High;
        }
    }
}

/// <summary>
/// Has no JsonPropertyName attributes, so default serialization uses the C# names Code and
/// ServiceID as keys.
/// </summary>
public sealed class ResolvedError
{
    public EErrorCodes Code { get; set; }
    public Guid ServiceID { get; set; }
}
