/*
 * Holds one replacement entry mapped from JSON. ID, Reference and Replacement are required; Room
 * is optional and is added to the call line only when set.
 */
using System.Text.Json.Serialization;

namespace QuabeVel.Contracts;

public class IClinicianReplacement
{

	[JsonPropertyName("id")]
	public required string ID { get; set; }

	[JsonPropertyName("reference")]
	public required string Reference { get; set; }

	[JsonPropertyName("replacement")]
	public required string Replacement { get; set; }

	[JsonPropertyName("room")]
	public string? Room { get; set; }

	
}
