/*
 * Carries the clinician replacement list read from the "clinicianReplacementList" JSON property;
 * it stays null when that property is absent.
 */
using System.Text.Json.Serialization;

namespace QuabeVel.Contracts;

public class ICallingSettings
{

	[JsonPropertyName("clinicianReplacementList")]
	public IClinicianReplacement[]? ClinicianReplacementList { get; set; }
	
}
