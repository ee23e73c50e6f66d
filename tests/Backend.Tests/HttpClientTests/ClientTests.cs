/*
 * Tests Client against a local HttpPeer, and tests the AuthTokenHandler token helpers. Each test
 * starts its own peer and checks what the peer recorded: method, path and query, Authorization
 * header and body. Other checks cover how failed replies and downloads come back. The token test
 * recomputes the HMAC-SHA256 signature and decodes the base64url payload itself.
 */
using System.Security.Cryptography;
using System.Text;
using HttpClient;

namespace Backend.Tests.HttpClientTests;

public class ClientTests
{
    [Fact]
    public async Task QueryIsMergedAndTheBearerGoesOnlyWhereAuthenticationIsRequired()
    {
        using var peer = new HttpPeer();

        // The URL already holds site=old and keep=1; the query argument must replace site, keep
        // the rest and encode the space as a plus.
        var response = await new Client(peer.Url + "/items?site=old&keep=1", true).Get("token", new() { ["site"] = "new site" });
        // Same token, but with false as the second argument, so the assertions expect no
        // Authorization header at all.
        await new Client(peer.Url + "/items", false).Post("{}", "token", null);

        Assert.True(response.Status);
        Assert.Equal(200, response.StatusCode);
        Assert.Equal("GET", peer.Received[0].Method);
        Assert.Contains("keep=1", peer.Received[0].Url);
        Assert.Contains("site=new+site", peer.Received[0].Url);
        Assert.DoesNotContain("old", peer.Received[0].Url);
        Assert.Equal("Bearer token", peer.Received[0].Authorization);
        Assert.Null(peer.Received[1].Authorization);
        Assert.Equal("{}", peer.Received[1].Body);
    }

    [Fact]
    public async Task FailedStatusGivesStatusFalseAndLeavesNoDownload()
    {
        using var peer = new HttpPeer { Reply = (_, _) => (500, "broken") };
        var destination = Path.Combine(Peers.TempFolder(), "app.zip");

        var response = await new Client(peer.Url, false).Put("{}", null, null);
        var download = await new Client(peer.Url, false).Download(destination, null, null);

        Assert.False(response.Status);
        // A 500 from the server comes back as status code 0, with the client's own text containing
        // "failed" rather than the server's body.
        Assert.Equal(0, response.StatusCode);
        Assert.Contains("failed", response.Content);
        Assert.False(download.Status);
        Assert.False(File.Exists(destination));
    }

    [Fact]
    public async Task DownloadIsWrittenToItsFile()
    {
        using var peer = new HttpPeer { Reply = (_, _) => (200, "archive bytes") };
        var destination = Path.Combine(Peers.TempFolder(), "app.zip");

        var response = await new Client(peer.Url + "/app.zip", false).Download(destination, null, null);

        Assert.True(response.Status);
        Assert.Equal("archive bytes", File.ReadAllText(destination));
    }

    [Fact]
    public void TokenVerifiesWithHmacSha256AndExpiresAfterItsLimit()
    {
        // The second payload's standard base64 holds "/", which base64url writes as "_".
        foreach (var payload in new[] { "{\"clientID\":\"c\"}", "{\"clientID\":\"c??\"}" })
        {
            // Header, payload and signature; the signature covers the first two parts joined by a
            // dot.
            var parts = AuthTokenHandler.GenerateJwtToken("secret", payload).Split('.');
            var signature = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("secret"))
                    .ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1])))
                .Replace("=", "").Replace('/', '_').Replace('+', '-');

            Assert.Equal(3, parts.Length);
            Assert.Equal(signature, parts[2]);
            // Base64url drops the padding, so it is put back: a 22-character part pads to (22 + 3)
            // / 4 * 4 = 24.
            Assert.Equal(payload, Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace('_', '/').Replace('-', '+').PadRight((parts[1].Length + 3) / 4 * 4, '='))));
        }

        AuthTokenHandler.CalculateExpiry(out var iat, out var exp, 60);
        Assert.Equal(60, exp - iat);
        Assert.InRange(iat, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
    }
}
