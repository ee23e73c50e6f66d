using System.Text.Json.Serialization;
 
namespace PmsAdapters.Models;
 
/// <summary>
/// Fields sent to the clinical system as a patient demographics update. JSON names mix camelCase
/// with snake_case, such as street_number and street, so they must be kept exactly as written.
/// </summary>
public class DemographicsUpdate
{
    /// <summary>
    /// GP address 
    /// </summary>
    [JsonPropertyName("gpAddress")]
    public string GpAddress { get; set; }

    /// <summary>
    /// Mobile phone number
    /// </summary>
    [JsonPropertyName("mobilePhone")]
    public string MobileTelephone { get; set; }

    /// <summary>
    /// Home phone number
    /// </summary>
    [JsonPropertyName("homePhone")]
    public string HomeTelephone { get; set; }

    /// <summary>
    /// Work phone number
    /// </summary>
    [JsonPropertyName("workPhone")]
    public string WorkTelephone { get; set; }

    /// <summary>
    /// Patient's email address
    /// </summary>
    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>
    /// Patient's next of kin
    /// </summary>
    [JsonPropertyName("nextOfKin")]
    public string NextOfKin { get; set; }

    /// <summary>
    /// Patient Address Number
    /// </summary>
    [JsonPropertyName("street_number")]
    public string HouseNumber { get; set; }

    /// <summary>
    /// Patient Address Road
    /// </summary>
    [JsonPropertyName("street")]
    public string Road { get; set; }

    /// <summary>
    /// Patient Address Locality or Town
    /// </summary>
    [JsonPropertyName("city")]
    public string Town { get; set; }

    /// <summary>
    /// Full address held as one string, next to the separate address parts.
    /// </summary>
    [JsonPropertyName("residentialAddress")]
    public string ResidentialAddress { get; set; }

    /// <summary>
    /// Patient Address Post Code
    /// </summary>
    [JsonPropertyName("postCode")]
    public string Postcode { get; set; }
}
