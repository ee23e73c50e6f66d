/*
 * Carries one request outcome: the body or message text, a success flag, and the HTTP status,
 * which is 0 unless given.
 */
namespace HttpClient
{
    public record ClientResponse
    {
        public string Content { get; }

        public bool Status { get; }

        public int StatusCode { get; }

        public ClientResponse(string response, bool status, int statusCode = 0)
        {
            Content = response;
            Status = status;
            StatusCode = statusCode;
        }
    }
}
