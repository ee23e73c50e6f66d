/*
 * Keeps a list of clinician replacement entries and uses it to rewrite a call line. A line equal
 * to an entry's Reference becomes that entry's Replacement, plus " - " and its Room when Room is
 * set. Any other line comes back unchanged. SetClinicianReplacements swaps in a whole list, while
 * Update upserts one entry by ID.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeVel.Contracts;
using Shared.Core.Models;

namespace QuabeVel.Calling;

public sealed class CallReplacementService
{
	private List<IClinicianReplacement> clinicianReplacements = new List<IClinicianReplacement>();

	public CallReplacementService()
	{
	}

	public void SetClinicianReplacements(IEnumerable<IClinicianReplacement> clinicianReplacementList)
	{
		clinicianReplacements = clinicianReplacementList.ToList();
	}

	/// <summary>
	/// Replaces the first entry with the same ID, or appends a new one; the break stops the loop
	/// before the changed list is enumerated again.
	/// </summary>
	public void Update(IClinicianReplacement clinicianReplacement)
	{
		foreach (var item in clinicianReplacements)
		{
			if (item.ID == clinicianReplacement.ID)
			{
				clinicianReplacements.Remove(item);
				break;
			}
		}

		clinicianReplacements.Add(clinicianReplacement);
	}

	public string GetClinicianReplacementCallLine(string inputString)
	{
		var returnString = string.Empty;

		// With duplicate references the first entry in the list wins.
		var clinicianReplacement = clinicianReplacements.FirstOrDefault(c => inputString == c.Reference);

		if(clinicianReplacement?.Replacement != null)
		{
        	returnString = clinicianReplacement.Replacement;

			if(clinicianReplacement?.Room != null)
			{
				returnString = returnString + " - " + clinicianReplacement.Room;
			}

			return returnString;
		}

		return inputString;
	}
}
