/*
 * Posts a call to the cloud patient-call endpoint as a trimmed doctor and client pair. It throws
 * when either line is blank after trimming or when the response reports failure; ComPortListener
 * picks these faults up through a continuation.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using QuabeVel.Http;

namespace QuabeVel.Calling;

public class CloudNotifier
{
	private readonly CallPatientHttpClient _httpClient;

	public CloudNotifier(CallPatientHttpClient httpClient)
	{
		_httpClient = httpClient;
	}


	public async Task Start(
		string lineOne,
		string lineTwo
	)
	{
		var doctor = lineOne.Trim();
		var client = lineTwo.Trim();

		if (string.IsNullOrEmpty(doctor) || string.IsNullOrEmpty(client))
		{
			throw new Exception("Doctor and patient values are required");
		}

		var response = await _httpClient.SendPostRequest(new { doctor = doctor, client = client });
		if (!response.Status)
		{
			throw new Exception("Failed to send patient call to cloud.");
		}
	}
}
