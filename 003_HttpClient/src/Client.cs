/*
 * Wraps one fixed URL in a REST client. Each verb method builds a lambda that issues its request,
 * and MakeRequest or MakeDownloadRequest runs that lambda on a new HttpClient. The runner adds a
 * bearer header when required and turns the reply into a ClientResponse. AddQueryToRequest merges
 * query parameters into the URL on every call. Body verbs send the given string as UTF-8 JSON, and
 * Download writes the reply body to a file instead of returning it.
 */
using System.Net.Http.Headers;
using System.Collections.Specialized;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Web;
using System.Text.Json.Serialization;

namespace HttpClient
{
    public class Client : IClient
    {
        private readonly string _url;
        /// <summary>
        /// When false, the token passed to any call is ignored and no Authorization header is sent.
        /// </summary>
        private readonly bool _authenticationRequired;

        public Client(string url, bool authenticationRequired)
        {
            _url = url;
            _authenticationRequired = authenticationRequired;
        }

        public async Task<ClientResponse> Delete(string authToken, Dictionary<string, string>? query = null)
        {
            return await MakeRequest((client) =>
            {
                return client.DeleteAsync(AddQueryToRequest(_url, query));
            }, authToken);
        }

        public async Task<ClientResponse> Get(string authToken, Dictionary<string, string>? query = null)
        {
            return await MakeRequest((client) =>
            {
                return client.GetAsync(AddQueryToRequest(_url, query));
            }, authToken);
        }

        public async Task<ClientResponse> Patch(string messageJson, string authToken, Dictionary<string, string>? query = null)
        {
            // The string is sent as given with Content-Type application/json; nothing here checks
            // that it is valid JSON.
            StringContent contentString = new StringContent(messageJson, Encoding.UTF8, "application/json");

            return await MakeRequest((client) =>
            {
                return client.PatchAsync(AddQueryToRequest(_url, query), contentString);
            }, authToken);
        }

        public async Task<ClientResponse> Post(string messageJson, string authToken, Dictionary<string, string>? query = null)
        {
            StringContent contentString = new StringContent(messageJson, Encoding.UTF8, "application/json");

            return await MakeRequest((client) =>
            {
                return client.PostAsync(AddQueryToRequest(_url, query), contentString);
            }, authToken);
        }
        public async Task<ClientResponse> Put(string messageJson, string authToken, Dictionary<string, string>? query = null)
        {
            StringContent contentString = new StringContent(messageJson, Encoding.UTF8, "application/json");

            return await MakeRequest((client) =>
            {
                return client.PutAsync(AddQueryToRequest(_url, query), contentString);
            }, authToken);
        }

        /// <summary>
        /// Issues the same GET as Get, but the reply body goes to the file at destination rather
        /// than into ClientResponse.Content.
        /// </summary>
        public async Task<ClientResponse> Download(string destination, string authToken, Dictionary<string, string>? query = null)
        {
            return await MakeDownloadRequest(destination, (client) =>
            {
                return client.GetAsync(AddQueryToRequest(_url, query));
            }, authToken);
        }

        private string AddQueryToRequest(string baseUrl, Dictionary<string, string>? urlParams)
        {
            UriBuilder uriBuilder = new UriBuilder(baseUrl);
            if (urlParams != null)
            {
                NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);
                foreach (KeyValuePair<string, string> kvp in urlParams)
                {
                    query[kvp.Key] = kvp.Value;
                }
                // ToString on the collection returned by ParseQueryString URL-encodes the keys and
                // values.
                uriBuilder.Query = query.ToString();
            }
            return uriBuilder.ToString();
        }

        private async Task<ClientResponse> MakeRequest(Func<System.Net.Http.HttpClient, Task<HttpResponseMessage>> request, string authToken)
        {
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                // The header is added only when this instance requires authentication and a
                // non-empty token was passed; otherwise the request goes out without one.
                if (!string.IsNullOrEmpty(authToken) && _authenticationRequired)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                }

                using HttpResponseMessage response = await request(client);

                // A failure returns a JSON object carrying the reason phrase in Content, with
                // Status false and StatusCode at its default of 0.
                if (!response.IsSuccessStatusCode)
                {
                    return new ClientResponse(
                      JsonSerializer.Serialize(new { ErrorMessage = "Http POST request failed. Reason: " + response.ReasonPhrase }),
                      false
                   );
                }

                // Success returns the body as text, true, and the numeric HTTP status.
                return new ClientResponse(await response.Content.ReadAsStringAsync(), true, (int)response.StatusCode);
            }
        }

        /// <summary>
        /// Matches MakeRequest up to the status check, then streams the body to disk instead of
        /// reading it into a string.
        /// </summary>
        private async Task<ClientResponse> MakeDownloadRequest(string destination, Func<System.Net.Http.HttpClient, Task<HttpResponseMessage>> request, string authToken)
        {
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                if (!string.IsNullOrEmpty(authToken) && _authenticationRequired)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                }

                using HttpResponseMessage response = await request(client);

                if (!response.IsSuccessStatusCode)
                {
                    return new ClientResponse(
                      JsonSerializer.Serialize(new { ErrorMessage = "Http POST request failed. Reason: " + response.ReasonPhrase }),
                      false
                   );
                }

                // File.Create overwrites any existing file at destination; it runs only after a
                // success status, so a failed request creates no file.
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                using (FileStream fs = File.Create(destination))
                {
                    await stream.CopyToAsync(fs);
                    fs.Flush();
                }
                // Content holds a fixed message, not the downloaded data.
                return new ClientResponse("Completed download request.", true , (int)response.StatusCode);
            }
        }
    }
}
