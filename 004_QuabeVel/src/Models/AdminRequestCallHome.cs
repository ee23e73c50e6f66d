/*
 * JSON shape of a call-home request: a request type, optional client info, service list and error
 * log, and the time of the next request; RequestType and NextRequestAt must be set at
 * construction.
 */
using QuabeVel.Enums;
using System.Text.Json.Serialization;
using Shared.Core.Models;

namespace QuabeVel.Models;
public class AdminRequestCallHome
{
    [JsonPropertyName("requestType")]
    public required string RequestType { get; set; }
    [JsonPropertyName("clientInfo")]
    public ClientInfo? ClientInfo { get; set; }
    [JsonPropertyName("mivabexServicesInformation")]
    public MivabexService[]? Services { get; set; }
    [JsonPropertyName("errorLog")]
    public MivabexServicesError[]? ErrorLog { get; set; }
    [JsonPropertyName("nextRequestAt")]
    public required DateTime NextRequestAt { get; set; }        
}
