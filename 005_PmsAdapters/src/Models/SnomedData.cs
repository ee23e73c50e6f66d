using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

/// <summary>
/// One coded entry to file back; Header "Comment" files it as a comment, "Problem" as a problem.
/// </summary>
public class SnomedData
{
    [JsonPropertyName("code")]
    public string Code { get; set; }
    [JsonPropertyName("label")]
    public string Label { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("header")]
    public string Header { get; set; }
    [JsonPropertyName("value")]
    public string Value { get; set; }
    [JsonPropertyName("units")]
    public string Units { get; set; }

    public SnomedData(string code, string label, string description, string header, string value, string units)
    {
        Code = code;
        Label = label;
        Description = description;
        Header = header;
        Value = value;
        Units = units;
    }
}
