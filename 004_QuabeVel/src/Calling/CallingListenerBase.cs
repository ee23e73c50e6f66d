/*
 * Delivers a patient call either to display devices over raw TCP or to a cloud endpoint over HTTP,
 * as shared helpers for subclasses. NotifyPlayers builds one PlayerCall and writes its JSON,
 * encoded as ASCII, to each device that has an IP, one connection at a time. NotifyCloud trims
 * both lines and posts them through the injected HTTP client. Both methods throw on failure, so a
 * failed connection stops delivery to the devices after it.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Http;
using QuabeVel.Models;
using Microsoft.Extensions.Logging;
using Shared.Core.Models;

namespace QuabeVel.Calling;

public class CallingListenerBase
{

    protected readonly ILogger Logger;
    protected readonly IErrorEmitter ErrorEmitter;
    protected readonly CancellationToken CancellationToken;
    protected readonly QuabeVelSettings Settings;
    private readonly CallPatientHttpClient _httpClient;

    public CallingListenerBase(
        ILogger logger,
        QuabeVelSettings settings,
        CallPatientHttpClient httpClient,
        IErrorEmitter errorEmitter,
        CancellationToken cancellationToken)
    {
        Logger = logger;
        Settings = settings;
        _httpClient = httpClient;
        ErrorEmitter = errorEmitter;
        CancellationToken = cancellationToken;
    }

    protected async Task NotifyPlayers(
        string lineOne,
        string lineTwo,
        bool beep,
        CallingDevice[] devices
    )
    {
        // The object is built once, so every device gets the same CallID and CallTime; the "o"
        // format gives a round-trip ISO 8601 UTC string.
        var callObject = new PlayerCall
        {
            CallBeep = beep,
            PluginID = string.Empty,
            CallID = Guid.NewGuid().ToString(),
            CallLines = new CallLines { LineOne = lineOne, LineTwo = lineTwo },
            CallTime = DateTime
                .UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
            Source = ECallSource.Pms,
        };

        foreach (var device in devices)
        {
            // Devices with a null or empty IP are skipped, while a malformed IP makes
            // IPAddress.Parse throw a FormatException.
            if (!string.IsNullOrEmpty(device.IP))
            {
                using var client = new TcpClient();
                var address = IPAddress.Parse(device.IP);
                await client.ConnectAsync(address, device.Port, CancellationToken);

                // The stream and client are disposed at the end of each iteration, which closes
                // the connection after each single write.
                using var ns = client.GetStream();
                var buffer = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(callObject));
                ns.Write(buffer, 0, buffer.Length);
            }
        }
    }

    protected async Task NotifyCloud(string lineOne, string lineTwo)
    {
        var doctor = lineOne.Trim();
        var patient = lineTwo.Trim();

        // The check comes after trimming, so whitespace-only lines are rejected as well.
        if (string.IsNullOrEmpty(doctor) || string.IsNullOrEmpty(patient))
        {
            throw new Exception("Doctor and patient values are required");
        }

        var response = await _httpClient.SendPostRequest(new { doctor, patient });

        if (!response.Status)
        {
            throw new Exception("Failed to send patient call to cloud.");
        }

    }
}
