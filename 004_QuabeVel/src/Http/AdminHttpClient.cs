using QuabeVel;

namespace QuabeVel.Http;

/// <summary>
/// The base URL comes from MivabexApi, unlike the other clients, which use ClientApi.
/// </summary>
public class AdminHttpClient : ConnectHttpClient
{
	const string _uri = "/client-services/integration-check-in";
	
	public AdminHttpClient(LanvaRia serviceManager) : this(GetConstructorParameters(serviceManager)) { }

	public AdminHttpClient((string api, string clientId) parameters) : base(parameters.api, parameters.clientId) { }

	private static (string api, string clientId) GetConstructorParameters(LanvaRia serviceManager)
	{
		var settings = serviceManager.CurrentServiceSettings;
		// Settings are read once at construction; later settings changes do not move an existing
		// client.
		return (settings.MivabexApi + _uri, settings.ClientID);
	}
}
