/*
 * Starts the service twice in one folder. The first start, with no usable settings, writes
 * defaults; the second start, with that file edited to a free port, keeps the file's ServiceID and
 * answers a ping.
 */
using System.Text.Json;
using Shared.Core.Models;

namespace Backend.Tests.Service;

public class StartTests
{
    [Fact]
    public void StartWritesDefaultSettingsThatTheNextStartKeepsAndAnswersAPing()
    {
        var port = Peers.FreeTcpPort();
        var folder = Peers.TempFolder();
        var settingsFile = Path.Combine(folder, ServiceHost.SettingsFileName);

        // A file that does not parse counts as none: defaults are written, listening on 7470.
        File.WriteAllText(settingsFile, "not settings");
        // Disposed at once, because the start only has to write the file; ServiceHost's
        // constructor returns once port 7470 accepts connections.
        using (new ServiceHost(null, 7470, folder))
        {
        }
        var written = JsonSerializer.Deserialize<QuabeVelSettings>(File.ReadAllText(settingsFile))!;
        // The second start reads its port from this edited file.
        written.Port = port;
        File.WriteAllText(settingsFile, JsonSerializer.Serialize(written));

        using var second = new ServiceHost(null, port, folder);
        var answer = JsonSerializer.Deserialize<SocketCommand<string>>(second.Send("PingRequest", "ping"))!;

        Assert.Equal("PingResponse", answer.MessageType);
        Assert.Equal(written.ServiceID, JsonSerializer.Deserialize<QuabeVelSettings>(File.ReadAllText(settingsFile))!.ServiceID);
        // The defaults include a generated, non-empty ServiceID.
        Assert.NotEqual(Guid.Empty, written.ServiceID);
    }
}
