/*
 * Auth token payload read from JSON; Access and ClientId stay null until filled, and iat and exp
 * stay raw integers.
 */
using System.Text.Json.Serialization;

namespace QuabeVel.Models;
public class AuthTokenPayload
{
    [JsonPropertyName("access")]
    public string Access { get; set; } = default!;
    [JsonPropertyName("clientID")]
    public string ClientId { get; set; } = default!;
    [JsonPropertyName("iat")]
    public long Iat { get; set; }
    [JsonPropertyName("exp")]
    public long Exp { get; set; }
}
