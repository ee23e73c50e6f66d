using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Win32.SafeHandles;
using Shared.Core.Models;

namespace Backend.Tests.Service;

/// <summary>
/// Jobs 9 to 13: the ComPort listener, the TCP command server, discovery, admin polling and errors.
/// </summary>
public class ServiceJobTests
{
    /// <summary>
    /// Writes an executable sh script at folder/path/name that appends "name args" to tools.log in
    /// its current directory, which is the service's working folder.
    /// </summary>
    private static void Tool(string folder, string path, string name)
    {
        var file = Path.Combine(folder, path, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, $"#!/bin/sh\necho \"{name} $*\" >> tools.log\n");
        File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// On Unix the backslashes are not separators, so Path.Combine keeps this whole string as one
    /// directory name inside the working folder.
    /// </summary>
    private const string UpdaterFolder = "C:\\Program Files (x86)\\Mivabex\\MivabexServiceUpdater\\";

    /// <summary>
    /// A working folder with Windows' tools and the updater played by scripts that record their calls.
    /// </summary>
    private static string FolderWithTools()
    {
        var folder = Peers.TempFolder();
        // These scripts go in bin, which ServiceHost puts first on PATH.
        foreach (var tool in new[] { "net.exe", "sc.exe", "taskkill.exe", "shutdown.exe" })
        {
            Tool(folder, "bin", tool);
        }
        Tool(folder, UpdaterFolder, "MivabexServiceUpdater.exe");
        return folder;
    }

    /// <summary>
    /// Polls every 100 ms for up to 200 tries (about 20 s) until tools.log contains expected. It
    /// then returns whatever the log holds, or an empty string if the log was never written, so a
    /// timeout shows up in the caller's assertion.
    /// </summary>
    private static async Task<string> ToolsLog(string folder, string expected)
    {
        var file = Path.Combine(folder, "tools.log");
        for (var tries = 0; tries < 200 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); tries++)
        {
            await Task.Delay(100);
        }
        return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
    }

    /// <summary>
    /// openpty from libc makes a pseudo-terminal pair: the master end plays the board, and the
    /// slave end is the device the service reads as its serial port.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr size);

    [DllImport("libc")]
    private static extern IntPtr ttyname(int fd);

    [Fact]
    public async Task ComPortFramesAreDecodedIntoCallsForTheCloudAndDevices()
    {
        using var cloud = new CloudPeer();
        using var device = new TcpPeer();
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        settings.CallingSettings = new()
        {
            Active = true, MessagingType = "ComPort", Port = 7, BaudRate = 9600, CallNotifyCloud = true,
            Devices = [new() { Name = "Lobby", IP = "127.0.0.1", Port = device.Port }]
        };
        var folder = Peers.TempFolder();
        // A zero result means the pair was created.
        Assert.Equal(0, openpty(out var master, out var slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
        // The symlink is named COM7 to match Port = 7, and it points at the slave's device path
        // from ttyname.
        File.CreateSymbolicLink(Path.Combine(folder, "COM7"), Marshal.PtrToStringAnsi(ttyname(slave))!);
        // Bytes written to the master arrive on the slave side.
        using var board = new FileStream(new SafeFileHandle(master, true), FileAccess.ReadWrite);
        using var service = new ServiceHost(settings, folder: folder);
        await service.WaitForOutput("Listening for ComPort connections");
        await Task.Delay(1000);

        // Zip pairs the two 7-character lines character by character and writes each character
        // after a 0x41 byte, so the lines arrive interleaved.
        var text = "Ann Lee".Zip("DR KHAN", (one, two) => new byte[] { 0x41, (byte)one, 0x41, (byte)two }).SelectMany(group => group);
        // The text sits between the frame's fixed leading bytes and its closing FF F4 0B.
        board.Write([0x10, 0xFF, 0x01, 0xFE, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, .. text, 0xFF, 0xF4, 0x0B]);
        board.Flush();

        // The device gets the two lines as a D300Message, and the cloud gets the first line as
        // doctor and the second as client.
        Assert.Contains("\"D300Message\":{\"Line1\":\"Ann Lee\",\"Line2\":\"DR KHAN\"}", await device.WaitFor(_ => true));
        Assert.Contains("\"doctor\":\"Ann Lee\",\"client\":\"DR KHAN\"", await cloud.Posted("patient-call"));

        // A frame too short to decode, then one whose padding byte 0B ends its first part, then
        // two frames in one write: each whole frame is one call.
        board.Write([0x10, 0xFF, 0x01, 0xFE, 0x11, 0x12, 0xFF, 0xF4, 0x0B]);
        board.Flush();
        await Task.Delay(500);
        board.Write([0x10, 0xFF, 0x01, 0xFE, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x41, (byte)'B', 0x41, (byte)'D', 0x41, (byte)'o', 0x41, (byte)'R', 0x41, 0x0B]);
        board.Flush();
        await Task.Delay(500);
        // The rest of the Bo frame comes in a later write, and the call still reads "Bo" over
        // "DR".
        board.Write([0x41, (byte)' ', 0xFF, 0xF4, 0x0B]);
        board.Flush();
        Assert.Contains("\"Line1\":\"Bo\",\"Line2\":\"DR\"", await device.WaitFor(call => call.Contains("Bo")));
        // Builds a whole frame for two equal-length lines in the same layout as above.
        byte[] Frame(string one, string two) => [0x10, 0xFF, 0x01, 0xFE, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, .. one.Zip(two, (a, b) => new byte[] { 0x41, (byte)a, 0x41, (byte)b }).SelectMany(group => group), 0xFF, 0xF4, 0x0B];
        // Both frames arrive in one write, and the test waits for the Cy call.
        board.Write([.. Frame("Cy", "DR"), .. Frame("Di", "DR")]);
        board.Flush();
        Assert.Contains("\"Line1\":\"Cy\",\"Line2\":\"DR\"", await device.WaitFor(call => call.Contains("Cy")));
        GC.KeepAlive(slave);
    }

    [Fact]
    public async Task CommandServerAnswersAndActsThroughTheServiceTools()
    {
        using var cloud = new CloudPeer();
        var folder = FolderWithTools();
        // An archive with one LanvaRia/LanvaRia.txt entry, which the cloud serves for the update
        // step.
        using (var archive = ZipFile.Open(Path.Combine(folder, "LanvaRia.zip"), ZipArchiveMode.Create))
        {
            archive.CreateEntry("LanvaRia/LanvaRia.txt");
        }
        var zip = File.ReadAllBytes(Path.Combine(folder, "LanvaRia.zip"));
        // Latin1 maps each byte from 0 to 255 to one char, so the zip's bytes fit in the string
        // reply.
        cloud.Http.Reply = (_, _) => (200, System.Text.Encoding.Latin1.GetString(zip));
        Directory.CreateDirectory(Path.Combine(folder, "services"));
        // Service states for the test, in the working folder's services directory: Stopped for
        // TeamViewer, Running for QuabeVel.
        File.WriteAllText(Path.Combine(folder, "services", "TeamViewer"), "Stopped");
        File.WriteAllText(Path.Combine(folder, "services", "QuabeVel"), "Running");
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        using var service = new ServiceHost(settings, folder: folder);

        var current = JsonSerializer.Deserialize<SocketCommand<QuabeVelSettings>>(service.Send("GetQuabeVelSettings", false))!;
        Assert.Equal(settings.ServiceID, current.Data.ServiceID);
        // 4 and 1 are Running and Stopped in ServiceControllerStatus, matching those files.
        Assert.Contains("\"QuabeVel\":4,\"TeamViewer\":1", service.Send("GetServicesStatuses", false));

        // The replies to these commands are ignored; their effects are checked through tools.log.
        service.Send("RestartService", "TeamViewer");
        service.Send("RestartService", "QuabeVel");
        service.Send("RestartComputer", false);
        service.Send("RollbackApplications", new[] { "LanvaRia" });
        current.Data.ClientID = "changed-client";
        // The non-ASCII ï checks that the settings reach the file with their characters intact.
        var changed = JsonSerializer.Serialize(current.Data).Replace("changed-client", "changed-clïent");
        // Sent as raw JSON so the edited settings go in unchanged as Data.
        service.Send($$"""{"MessageType":"SetQuabeVelSettings","Data":{{changed}}}""");

        var log = await ToolsLog(folder, "MivabexServiceUpdater.exe restart\nMivabexServiceUpdater.exe restart");
        // Each command maps to tool calls in order. A TeamViewer restart becomes net stop then
        // start, and a QuabeVel restart becomes the updater's restart. RestartComputer becomes
        // shutdown /r /f /t 00, a rollback becomes the updater's rollback, and the new settings
        // bring another updater restart.
        Assert.Equal(
            ["net.exe stop TeamViewer", "net.exe start TeamViewer", "MivabexServiceUpdater.exe restart", "shutdown.exe /r /f /t 00", "MivabexServiceUpdater.exe rollback", "MivabexServiceUpdater.exe restart"],
            log.Trim().Split('\n'));
        Assert.Equal("changed-clïent", JsonSerializer.Deserialize<QuabeVelSettings>(File.ReadAllText(Path.Combine(folder, ServiceHost.SettingsFileName)))!.ClientID);

        // The update downloads LanvaRia from the cloud and runs the updater's update, and the
        // archive's content is found under the Updates path inside the working folder.
        service.Send("UpdateApplications", new { updateUrl = cloud.Url, apps = new[] { "LanvaRia" } });
        Assert.Contains("MivabexServiceUpdater.exe update", await ToolsLog(folder, "update"));
        Assert.True(File.Exists(Path.Combine(folder, "C:\\Program Files (x86)\\Mivabex\\Updates\\", "LanvaRia", "LanvaRia.txt")));
    }

    [Fact]
    public async Task ARegistrationIsAnsweredToThePeersPortAndThePeerIsListed()
    {
        using var cloud = new CloudPeer();
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        settings.ContactAdmin = true;
        using var service = new ServiceHost(settings);
        var peerId = Guid.NewGuid();

        // Register announces a peer on a free port, and its return value receives the service's
        // answer.
        using var peer = Registration.Register(service, Peers.FreeTcpPort(), peerId, false, "Hillside");
        var answer = await peer.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(20));

        var registration = JsonSerializer.Deserialize<SocketCommand<MivabexService>>(answer.Buffer)!;
        // The answer is a ServiceRegistration carrying this service's own ID and marking it
        // primary.
        Assert.Equal(("ServiceRegistration", settings.ServiceID, true), (registration.MessageType, registration.Data.ID, registration.Data.PrimaryService));
        Assert.Contains(Registration.ConnectedServices(service), known => known.ID == peerId && known.Settings.PmsSettings.Site == "Hillside");
    }

    [Fact]
    public async Task AdminActionsAreCarriedOutHereOrForwardedToTheirService()
    {
        using var cloud = new CloudPeer();
        using var peer = new TcpPeer();
        var peerId = Guid.NewGuid();
        var registered = new TaskCompletionSource();
        var settings = ServiceHost.Settings(Peers.FreeTcpPort(), cloud.Url);
        settings.ContactAdmin = true;
        // The action list is held back until the peer is registered, so the action for peerId has
        // a known service to go to.
        cloud.AdminActions = () =>
        {
            // Wait blocks the cloud's reply for up to 30 s.
            registered.Task.Wait(TimeSpan.FromSeconds(30));
            return $$"""
                {"actions":[{"action":"restart","entities":["TeamViewer"],"serviceId":"{{settings.ServiceID}}"},
                            {"action":"restart","entities":["QuabeVel"],"serviceId":"{{peerId}}"}]}
                """;
        };
        var folder = FolderWithTools();
        using var service = new ServiceHost(settings, folder: folder);
        using (Registration.Register(service, peer.Port, peerId, false, "Hillside"))
        {
            await Registration.WaitForServices(service, 2);
        }
        // Releases the held action list.
        registered.SetResult();

        // The health check lists service information, beginning with this service's ID.
        var healthCheck = await cloud.Posted("integration-check-in", "\"requestType\":\"healthCheck\"");
        Assert.Contains($"\"mivabexServicesInformation\":[{{\"ID\":\"{settings.ServiceID}\"", healthCheck);
        // The action for this service runs locally through net.exe.
        Assert.Contains("net.exe stop TeamViewer\nnet.exe start TeamViewer", await ToolsLog(folder, "start TeamViewer"));
        // The action for peerId is forwarded to the peer as RestartService, with the entity as
        // Data.
        var forwarded = JsonSerializer.Deserialize<SocketCommand<string>>(await peer.WaitFor(message => message.Contains("RestartService")))!;
        Assert.Equal("QuabeVel", forwarded.Data);
    }

    [Fact]
    public async Task AnAdminActionThatFailsIsReportedAsAnError()
    {
        // A single restart action addressed to an unknown service id.
        using var cloud = new CloudPeer { AdminActions = () => $$"""{"actions":[{"action":"restart","entities":["TeamViewer"],"serviceId":"{{Guid.NewGuid()}}"}]}""" };
        var settings = ConnectJobTests.Integrating(cloud);
        settings.ContactAdmin = true;
        using var service = new ServiceHost(settings, folder: FolderWithTools());

        // The failed action is posted to the cloud as an error with code 300.
        await cloud.Posted("parental-nagging", "\"code\":300");
    }

    [Fact]
    public async Task ASecondaryForwardsItsErrorsAndTheirResolutionToThePrimary()
    {
        using var cloud = new CloudPeer();
        using var primary = new TcpPeer();
        var settings = ConnectJobTests.Integrating(cloud);
        using var service = new ServiceHost(settings);
        // These arguments and the RequestRegistration message type make the TcpPeer this service's
        // primary. The test waits for the service's reply before closing the socket.
        using (var udp = Registration.Register(service, primary.Port, Guid.NewGuid(), true, "Riverside", "RequestRegistration"))
        {
            await udp.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(20));
        }

        // A command that does not parse raises the error that the secondary reports to the
        // primary.
        service.Send("{ not json");

        var error = JsonSerializer.Deserialize<JsonElement>(await primary.WaitFor(message => message.Contains("\"ReportError\"")));
        // The report carries code 30 and this service's ID.
        Assert.Equal(30, error.GetProperty("Data").GetProperty("code").GetInt32());
        Assert.Equal(settings.ServiceID, error.GetProperty("Data").GetProperty("serviceId").GetGuid());
        await primary.WaitFor(message => message.Contains("\"ReportErrorResolved\""));

        // With the primary gone, the reports fail and the service goes on.
        primary.Dispose();
        await Task.Delay(4000);
        // A ping confirms that the command server still answers after the reports have failed.
        Assert.Contains("PingResponse", service.Send("PingRequest", false));
    }
}
