/*
 * JSON shape of a call-home reply: a required list of actions, each naming an action, its entities
 * and a service ID, with optional data carrying an update URL or settings.
 */
using System.Text.Json.Serialization;
using Shared.Core.Models;

namespace QuabeVel.Models;
public class AdminResponseCallHome
{
    [JsonPropertyName("actions")]
    public required AdminResponseCallHomeActions[] Actions { get; set; }
}
public class AdminResponseCallHomeActions
{
    [JsonPropertyName("action")]
    public required string Action { get; set; }
    [JsonPropertyName("entities")]
    public required string[] Entities { get; set; }
    [JsonPropertyName("serviceId")]
    public required Guid ServiceID { get; set; }
    [JsonPropertyName("data")]
    public AdminResponseCallHomeActionsData? Data { get; set; }
}
public class AdminResponseCallHomeActionsData
{
    [JsonPropertyName("updateUrl")]
    public string? UpdateUrl { get; set; }
    [JsonPropertyName("settings")]
    public QuabeVelSettings? Settings { get; set; }
}
