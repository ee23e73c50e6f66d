/*
 * Declares the six operations Client implements: five HTTP verbs that return a ClientResponse, and
 * a download that saves the body to a file. Each one takes a bearer token and optional query
 * parameters that are merged into the URL.
 */
namespace HttpClient
{
    public interface IClient
    {
        public Task<ClientResponse> Post(string messageJson, string authToken, Dictionary<string, string>? urlParams);

        public Task<ClientResponse> Get(string authToken, Dictionary<string, string>? urlParams);

        public Task<ClientResponse> Put(string messageJson, string authToken, Dictionary<string, string>? urlParams);

        public Task<ClientResponse> Patch(string messageJson, string authToken, Dictionary<string, string>? urlParams);

        public Task<ClientResponse> Delete(string authToken, Dictionary<string, string>? urlParams);

        public Task<ClientResponse> Download(string destination, string authToken, Dictionary<string, string>? urlParams);
    }
}
