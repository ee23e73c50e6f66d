/*
 * Unit tests on Shared.Core: settings round trips through SettingsManagerBase, the
 * first-in-first-out request queue, FileWorker's file and archive operations, the TCP client and
 * named pipe, the string-tolerant JSON converters, enum display names, and UnixTime.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Shared.Core;
using Shared.Core.Extensions;
using Shared.Core.Models;

namespace Backend.Tests.SharedCore;

public class SharedCoreTests
{
    /// <summary>
    /// Exposes SettingsManagerBase over a real FileWorker at a chosen path.
    /// </summary>
    private sealed class TestSettingsManager(string path) : SettingsManagerBase<QuabeVelSettings>(new FileWorker(), path);

    [Fact]
    public void SettingsAreWrittenAndReadBackAndABadFileReadsAsNull()
    {
        var path = Path.Combine(Peers.TempFolder(), "Settings.json");
        var manager = new TestSettingsManager(path);
        // A file that does not exist reads as null.
        Assert.Null(manager.GetSettingsFromFile());

        var settings = new QuabeVelSettings { ClientID = "client", PmsSettings = { Site = "North" } };
        Assert.True(manager.UpdateSettings(settings));
        var read = manager.GetSettingsFromFile()!;
        Assert.Equal(settings.ServiceID, read.ServiceID);
        Assert.Equal("North", read.PmsSettings.Site);
        // Port was never set, so 7470 is the default that comes back.
        Assert.Equal(7470, read.Port);

        // A file that does not parse also reads as null.
        File.WriteAllText(path, "{ not json");
        Assert.Null(manager.GetSettingsFromFile());
    }

    [Fact]
    public void RequestsLeaveTheQueueInTheOrderTheyCame()
    {
        var queue = new RequestManagerBase<string>();
        queue.AddRequest("first");
        queue.AddRequest("second");
        queue.AddRequest("third");
        // Removing a request from the middle keeps the rest in arrival order.
        queue.RemoveRequest("second");

        Assert.Equal("first", queue.GetNextRequest());
        Assert.Equal("third", queue.GetNextRequest());
        Assert.False(queue.HasRequestToProcess);
    }

    [Fact]
    public void FileWorkerReportsFailureAsFalseOrEmpty()
    {
        var worker = new FileWorker();
        var folder = Peers.TempFolder();
        var missing = Path.Combine(folder, "missing");

        // Each failure here is a return value rather than an exception: false for moves, deletes,
        // extractions and writes, and an empty string or empty list for reads.
        Assert.False(worker.MoveDirectory("missing", folder, Path.Combine(folder, "target")));
        Assert.False(worker.DeleteDirectory(missing));
        Assert.False(worker.ExtractFromZip(Path.Combine(folder, "missing.zip")));
        Assert.Equal(string.Empty, worker.GetFileContents(missing));
        Assert.Empty(worker.ListDirectoryFiles(missing));
        // The parent folder does not exist, so the write fails.
        Assert.False(worker.WriteToFile(Path.Combine(missing, "file.txt"), "text"));
    }

    [Fact]
    public void DownloadedArchiveIsExtractedBesideItselfAndAFolderMovesIntoItsTarget()
    {
        var worker = new FileWorker();
        var updates = Peers.TempFolder();
        var content = Peers.TempFolder();
        Directory.CreateDirectory(Path.Combine(content, "App"));
        File.WriteAllText(Path.Combine(content, "App", "app.txt"), "new");
        // CreateFromDirectory leaves out the base folder, so the archive holds App/app.txt.
        ZipFile.CreateFromDirectory(content, Path.Combine(updates, "App.zip"));

        // Extraction goes next to the archive, giving updates/App/app.txt.
        Assert.True(worker.ExtractFromZip(Path.Combine(updates, "App.zip")));
        Assert.Equal("new", worker.GetFileContents(Path.Combine(updates, "App", "app.txt")));

        var install = Peers.TempFolder();
        // An App folder already in the target does not stop the move.
        Directory.CreateDirectory(Path.Combine(install, "App"));
        Assert.True(worker.MoveDirectory("App", updates, install));
        Assert.Equal("new", worker.GetFileContents(Path.Combine(install, "App", "app.txt")));
        // The source folder is gone after the move.
        Assert.False(worker.DirectoryExists(Path.Combine(updates, "App")));
    }

    [Fact]
    public async Task TcpClientSendsOneNewlineEndedMessagePerConnection()
    {
        // Port 0 lets the system pick a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        var received = Peers.ReceiveOneAsync(listener);
        new Shared.Core.TcpClient().Send("127.0.0.1", port, "{\"MessageType\":\"PingRequest\"}");

        // The message arrives followed by Environment.NewLine.
        Assert.Equal("{\"MessageType\":\"PingRequest\"}" + Environment.NewLine, await received.WaitAsync(TimeSpan.FromSeconds(20)));
        listener.Stop();
    }

    [Fact]
    public async Task NamedPipeDeliversAMessageToItsListener()
    {
        // A unique name keeps this pipe apart from other runs.
        var pipe = "backend-tests-" + Guid.NewGuid().ToString("N")[..8];
        var received = new TaskCompletionSource<string>();
        // MessageReceived is a static event, so this handler sees messages from any pipe;
        // TrySetResult keeps later messages from throwing.
        NamedPipe.MessageReceived += (_, message) => received.TrySetResult(message);
        // Listen runs on a background thread so it neither blocks the test nor keeps the process
        // alive.
        new Thread(() => NamedPipe.Listen(pipe)) { IsBackground = true }.Start();

        NamedPipe.SendMessage(pipe, "log line", 5000);

        Assert.Equal("log line", await received.Task.WaitAsync(TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public void StringFormsOfBooleansAndIntegersAreRead()
    {
        var options = new JsonSerializerOptions { Converters = { new JsonBooleanConverter(), new JsonIntegerConverter() } };

        // The strings "true" and "1" read as true, plain JSON booleans still work, and "12" reads
        // as 12.
        Assert.True(JsonSerializer.Deserialize<bool>("\"true\"", options));
        Assert.True(JsonSerializer.Deserialize<bool>("\"1\"", options));
        Assert.False(JsonSerializer.Deserialize<bool>("false", options));
        Assert.Equal(12, JsonSerializer.Deserialize<int>("\"12\"", options));
        // Any other string throws JsonException.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<bool>("\"maybe\"", options));
    }

    private enum Sample
    {
        [DisplayName("shown")]
        Named,
        Plain
    }

    [Fact]
    public void DisplayValueIsTheDisplayNameOrTheMemberName()
    {
        Assert.Equal("shown", Sample.Named.GetDisplayValue());
        Assert.Equal("Plain", EnumExtensions.GetDisplayValue(Sample.Plain));
        // UnixTime starts at the Unix epoch in UTC, so adding 3600 seconds gives 01:00.
        Assert.Equal(new DateTime(1970, 1, 1, 1, 0, 0, DateTimeKind.Utc), new UnixTime().AddSeconds(3600));
    }
}
