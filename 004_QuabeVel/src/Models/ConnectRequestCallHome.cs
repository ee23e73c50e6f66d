/*
 * Wraps a CallHome under the key callHome; CallHome mixes snake_case keys with errorLog in
 * camelCase, and IntegrationInfo only nests the services array under services.
 */
using System.Text.Json.Serialization;
using Shared.Core.Models;

namespace QuabeVel.Models;
public class ConnectRequestCallHome
{
    [JsonPropertyName("callHome")]
    public CallHome? CallHome { get; set; }
}
public class CallHome
{
    [JsonPropertyName("request_type")]
    public string? RequestType { get; set; }
   
    [JsonPropertyName("client_info")]
    public ClientInfo? ClientInfo { get; set; }
    [JsonPropertyName("integration_info")]
    public IntegrationInfo? IntegrationInfo { get; set; }
    [JsonPropertyName("errorLog")]
    public MivabexServicesError[]? ErrorLog { get; set; }
}
public class IntegrationInfo
{
    [JsonPropertyName("services")]
    public MivabexService[]? Services { get; set; }
} 
