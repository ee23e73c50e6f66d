/*
 * Client for the patient-call endpoint. The URL is the current service's ClientApi base plus this
 * path, and tokens are signed with its ClientID; CloudNotifier posts calls through it.
 */
using QuabeVel;

namespace QuabeVel.Http;

public class CallPatientHttpClient : ConnectHttpClient
{
	const string _uri = "/integration-request/patient-call";

	public CallPatientHttpClient(LanvaRia serviceManager) : this(GetConstructorParameters(serviceManager)) { }

	public CallPatientHttpClient((string api, string clientId) parameters) : base(parameters.api, parameters.clientId) { }

	private static (string api, string clientId) GetConstructorParameters(LanvaRia serviceManager)
	{
		var settings = serviceManager.CurrentServiceSettings;
		return (settings.ClientApi + _uri, settings.ClientID);
	}
}
