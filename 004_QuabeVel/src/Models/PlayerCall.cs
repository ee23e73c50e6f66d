/*
 * Call shown on a player: IDs, whether to beep, two display lines, call time as text and its
 * source, all required.
 */
using QuabeVel.Enums;
using System.Text.Json.Serialization;

namespace QuabeVel.Models;

public class PlayerCall
{
    public required string CallID { get; set; }
    public required string PluginID { get; set; }
    public required bool CallBeep { get; set; }
    /// <summary>
    /// Written under the key D300Message, with its lines as Line1 and Line2.
    /// </summary>
    [JsonPropertyName("D300Message")]
    public required CallLines CallLines { get; set; }
    public required string CallTime { get; set; }
    public required ECallSource Source { get; set; }
}
public class CallLines
{
    [JsonPropertyName("Line1")]
    public required string LineOne { get; set; }
    [JsonPropertyName("Line2")]
    public required string LineTwo { get; set; }
}
