/*
 * Body carrying an update URL and the list of apps, both required.
 */
using System.Text.Json.Serialization;

namespace QuabeVel.Models;
internal sealed class UpdateServiceTcpRequestBody
{
    [JsonPropertyName("updateUrl")]
    public required string UpdateUrl { get; set; }
    [JsonPropertyName("apps")]
    public required string[] Apps { get; set; }
}
