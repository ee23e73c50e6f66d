/*
 * Wraps one integration's settings under the settings key.
 */
using System.Text.Json.Serialization;

namespace QuabeVel.Models;
public class ConnectResponsePmsSettings
{
    [JsonPropertyName("settings")]
    public RequestIntegration? Settings { get; set; }
}
