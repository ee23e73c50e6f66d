/*
 * Client for the pms-settings endpoint, built from the current service's ClientApi base plus this
 * path and its ClientID. The tuple constructor takes the URL and ID directly.
 */
using QuabeVel;

namespace QuabeVel.Http;

public class PmsSettingsHttpClient : ConnectHttpClient
{
	const string _uri = "/integration-request/pms-settings";

	public PmsSettingsHttpClient(LanvaRia serviceManager) : this(GetConstructorParameters(serviceManager)) { }

	public PmsSettingsHttpClient((string api, string clientId) parameters) : base(parameters.api, parameters.clientId) { }

	private static (string api, string clientId) GetConstructorParameters(LanvaRia serviceManager)
	{
		var settings = serviceManager.CurrentServiceSettings;
		return (settings.ClientApi + _uri, settings.ClientID);
	}
}
