/*
 * Base class for the integration clients. Each GET or POST carries a freshly built HS256 JSON Web
 * Token whose payload holds the integration access, the client ID and a 30-minute validity window.
 * POST bodies of any type are serialised to JSON first. The token is signed by hand: header and
 * payload are base64url-encoded, joined by a dot and signed with HMAC-SHA256 keyed by the UTF-8
 * bytes of SecreyKey, and the base64url signature is appended.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using HttpClient;
using QuabeVel.Models;

namespace QuabeVel.Http;

public abstract class ConnectHttpClient : Client
{
	protected readonly string ClientId;
	protected readonly string SecreyKey = "<SECRET_KEY>";

	/// <summary>
	/// Basic HTTP Client for Mivabex servers.
	/// </summary>
	/// <param name="url"></param>
	/// <param name="clientId"></param>
	public ConnectHttpClient(string url, string clientId) : base(url, true) 
	{ 
		ClientId = clientId;
	}

	public async Task<ClientResponse> SendGetRequest(Dictionary<string, string>? query = null)
	{	
		var authToken = GetAuthToken();
		return await Get(authToken, query);
	}

	public async Task<ClientResponse> SendPostRequest<T>(T data, Dictionary<string, string>? query = null)
	{
		return await SendPostRequest(JsonSerializer.Serialize(data), query);
	}

	public async Task<ClientResponse> SendPostRequest(string data, Dictionary<string, string>? query = null)
	{
		var authToken = GetAuthToken();
		return await Post(data, authToken, query);
	}

	private string GetAuthToken()
	{
		// 1800 seconds is 30 minutes, the same as the default, so iat 1000 gives exp 2800.
		CalculateExpiry(out var iat, out var exp, 1800);
		var payload = new AuthTokenPayload
		{
			Access = "integration",
			ClientId = ClientId,
			Iat = iat,
			Exp = exp
		};

		return GenerateJwtToken(SecreyKey, JsonSerializer.Serialize(payload));
	}

	private string GenerateJwtToken(string secureToken, string payload)
	{
		var header = "{\"alg\": \"HS256\", \"typ\":\"JWT\"}";
		// Removing "=" padding here, and swapping / and + for _ and - below, gives the base64url
		// form that JWT requires.
		var bsHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(header)).Replace("=", "");
		var bsPayload = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).Replace("=", "");
		// Header and payload are signed as base64url, the form they take in the token.
		var bsHashable = $"{bsHeader}.{bsPayload}".Replace('/', '_').Replace('+', '-');

		// Encrypt the hashable string with the token
		var payloadBytes = Encoding.UTF8.GetBytes(bsHashable);
		var keyBytes = Encoding.UTF8.GetBytes(secureToken);
		HMACSHA256 hmac = new HMACSHA256(keyBytes);
		var bsHashed = Convert.ToBase64String(hmac.ComputeHash(payloadBytes));

		// The signature's padding is removed here. The Replace below also passes over the header
		// and payload, which are already converted, so it changes nothing there.
		var jwtToken = $"{bsHashable}.{bsHashed.Replace("=", "")}";
		// Turns the signature's standard base64 into base64url.
		jwtToken = jwtToken.Replace('/', '_').Replace('+', '-');
		return jwtToken;
	}

	private void CalculateExpiry(out long iat, out long exp, int limit = (30 * 60))
	{
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Convert.ToInt64 rounds the fractional seconds since the Unix epoch to the nearest whole
		// second.
		iat = Convert.ToInt64((DateTime.UtcNow - epoch).TotalSeconds);
		exp = iat + limit;
	}
}
