using System.Text.Json.Serialization;

namespace QuabeVel.Models;

/// <summary>
/// Asks Connect for the practice system settings of this service's provider and site.
/// </summary>
public class ConnectRequestPmsSettings
{
    [JsonPropertyName("serviceId")]
    public Guid ServiceID { get; set; }
    [JsonPropertyName("provider")]
    public string? Provider { get; set; }
    [JsonPropertyName("site")]
    public string? Site { get; set; }
}
