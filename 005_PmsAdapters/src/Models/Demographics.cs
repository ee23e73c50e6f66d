/*
 * JSON shape with snake_case names; every field, date of birth included, is a string, so nothing
 * is parsed or checked on the way through, and a field absent from the JSON stays null.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

/// <summary>
/// Person details shared by patient and doctor records.
/// </summary>
public class Demographics
{
    [JsonPropertyName("integration_id")]
    public string IntegrationId { get; set; }
    [JsonPropertyName("title")]
    public string Title { get; set; }
    [JsonPropertyName("first_name")]
    public string FirstName { get; set; }
    [JsonPropertyName("last_name")]
    public string LastName { get; set; }
    /// <summary>
    /// No date format is fixed here; Dob holds whatever text the producer wrote.
    /// </summary>
    [JsonPropertyName("dob")]
    public string Dob { get; set; }
    [JsonPropertyName("sex")]
    public string Sex { get; set; }
    [JsonPropertyName("ethnicity")]
    public string Ethnicity { get; set; }
    [JsonPropertyName("mobile_number")]
    public string MobileNumber { get; set; }
    [JsonPropertyName("home_number")]
    public string HomeNumber { get; set; }
    [JsonPropertyName("work_number")]
    public string WorkNumber { get; set; }
    [JsonPropertyName("email")]
    public string Email { get; set; }
    /// <summary>
    /// The address is split into house number, street, village, town, county and post code, unlike
    /// Location's street and street2 lines.
    /// </summary>
    [JsonPropertyName("house_number")]
    public string HouseNumber { get; set; }
    [JsonPropertyName("street")]
    public string Street { get; set; }
    [JsonPropertyName("village")]
    public string Village { get; set; }
    [JsonPropertyName("town")]
    public string Town { get; set; }
    [JsonPropertyName("county")]
    public string County { get; set; }
    [JsonPropertyName("post_code")]
    public string PostCode { get; set; }
}
