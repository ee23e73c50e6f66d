/*
 * Client for the calling-settings endpoint, built from the current service's ClientApi base plus
 * this path and its ClientID. The tuple constructor lets a caller pass the URL and ID directly.
 */
using QuabeVel;

namespace QuabeVel.Http;

public class CallingSettingsHttpClient : ConnectHttpClient
{
	const string _uri = "/integration-request/calling-settings";

	public CallingSettingsHttpClient(LanvaRia serviceManager) : this(GetConstructorParameters(serviceManager)) { }

	public CallingSettingsHttpClient((string api, string clientId) parameters) : base(parameters.api, parameters.clientId) { }

	private static (string api, string clientId) GetConstructorParameters(LanvaRia serviceManager)
	{
		var settings = serviceManager.CurrentServiceSettings;
		return (settings.ClientApi + _uri, settings.ClientID);
	}
}
