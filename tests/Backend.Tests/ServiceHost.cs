/*
 * Runs QuabeVel.dll under dotnet as a child process in a working folder, optionally writing its
 * settings file first. It collects stdout and stderr into Output, and the constructor blocks until
 * the service's TCP port accepts. Tests then talk to the service with Send, wait on its log with
 * WaitForOutput, and kill it with Dispose.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Shared.Core.Models;

namespace Backend.Tests;

/// <summary>
/// The built service started as README starts it: from its own working folder holding the settings
/// file, with the probe address at 127.0.0.1.
/// </summary>
public sealed class ServiceHost : IDisposable
{
    /// <summary>
    /// On Unix the backslashes are not separators, so combined with Folder this is one file whose
    /// name is the whole Windows path.
    /// </summary>
    public const string SettingsFileName = "C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json";

    private readonly Process _process;
    private readonly StringBuilder _output = new();

    public string Folder { get; }

    public int Port { get; }

    public string Output
    {
        get
        {
            // Output events arrive on other threads, so reads and appends share this lock.
            lock (_output) return _output.ToString();
        }
    }

    public ServiceHost(QuabeVelSettings? settings, int? port = null, string? folder = null)
    {
        Folder = folder ?? Peers.TempFolder();
        // With no port given, settings must not be null.
        Port = port ?? settings!.Port;
        if (settings != null)
        {
            File.WriteAllText(Path.Combine(Folder, SettingsFileName), JsonSerializer.Serialize(settings));
        }

        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "QuabeVel.dll")}\" --ProbeAddress=127.0.0.1")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        // Folder/bin goes first on PATH, so the tool scripts there are found before the system
        // ones; ":" is the Unix separator.
        start.Environment["PATH"] = Path.Combine(Folder, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        _process = Process.Start(start)!;
        // Both streams go into one buffer, and a null Data at the end of a stream adds an empty
        // line.
        _process.OutputDataReceived += (_, line) => { lock (_output) _output.AppendLine(line.Data); };
        _process.ErrorDataReceived += (_, line) => { lock (_output) _output.AppendLine(line.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        WaitForPort();
    }

    /// <summary>
    /// A settings object as the tests use it: everything off but what a test turns on.
    /// </summary>
    public static QuabeVelSettings Settings(int port, string cloud) => new()
    {
        Port = port,
        Debug = true,
        ClientID = "test-client",
        ClientApi = cloud + "/api",
        MivabexApi = cloud + "/api"
    };

    /// <summary>
    /// One command on the service's TCP port, and its answer.
    /// </summary>
    public string Send(string message)
    {
        // Each command uses its own connection.
        using var client = new System.Net.Sockets.TcpClient("127.0.0.1", Port);
        using var stream = client.GetStream();
        var bytes = Encoding.UTF8.GetBytes(message + "\n");
        stream.Write(bytes, 0, bytes.Length);
        // Shutting down the send side marks the end of the command, and ReadToEnd then returns
        // once the service closes the connection.
        client.Client.Shutdown(SocketShutdown.Send);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd().Trim();
    }

    public string Send<T>(string messageType, T data) =>
        Send(JsonSerializer.Serialize(new SocketCommand<T> { MessageType = messageType, Data = data, Sender = new() { IP = "127.0.0.1", Port = 1 } }));

    public Task WaitForOutput(string text) =>
        Peers.Eventually(() => Output.Contains(text) ? text : null, () => $"The service never logged \"{text}\". Output:\n{Output}");

    /// <summary>
    /// Retries every 200 ms. Once 30 s have passed or the process has exited, the SocketException
    /// is no longer caught and reaches the caller.
    /// </summary>
    private void WaitForPort()
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                using var client = new System.Net.Sockets.TcpClient("127.0.0.1", Port);
                client.Client.Shutdown(SocketShutdown.Both);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < until && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        try
        {
            // Kill(true) also ends child processes, such as tool scripts still running.
            // InvalidOperationException is ignored so the process is still disposed.
            _process.Kill(true);
            _process.WaitForExit(10000);
        }
        catch (InvalidOperationException)
        {
        }
        _process.Dispose();
    }
}
