/*
 * JSON shape of one practice site with snake_case names, tagged with a request_id, with contact
 * numbers and a two-line street address, all as strings.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class Location
{
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }
    [JsonPropertyName("integration_location_id")]
    public string IntegrationLocationId { get; set; }
    /// <summary>
    /// In the EMIS Web tests both the organisation name and the location type description arrive
    /// here, as Riverside Surgery and Main site.
    /// </summary>
    [JsonPropertyName("location_name")]
    public string LocationName { get; set; }
    [JsonPropertyName("email")]
    public string Email { get; set; }
    [JsonPropertyName("phone")]
    public string Phone { get; set; }
    [JsonPropertyName("fax")]
    public string Fax { get; set; }
    [JsonPropertyName("street")]
    public string Street { get; set; }
    [JsonPropertyName("street2")]
    public string Street2 { get; set; }
    [JsonPropertyName("town")]
    public string Town { get; set; }
    [JsonPropertyName("post_code")]
    public string PostCode { get; set; }
    [JsonPropertyName("county")]
    public string County { get; set; }
}
