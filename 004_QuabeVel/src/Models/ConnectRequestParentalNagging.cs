using System.Text.Json.Serialization;

namespace QuabeVel.Models;

/// <summary>
/// What Connect answers a poll with: a request header and its body, or a message such as
/// "Not authenticated".
/// </summary>
public class ConnectRequestParentalNagging
{
    [JsonPropertyName("message")]
    public string? Message { get; set; }
    [JsonPropertyName("parentalNagging")]
    public ParentalNagging? ParentalNagging { get; set; }
    [JsonPropertyName("request")]
    public RequestObject? Request { get; set; }
}

public class ParentalNagging
{
    [JsonPropertyName("requestType")]
    public string? RequestType { get; set; }
    [JsonPropertyName("requestId")]
    public string? RequestId { get; set; }
}
