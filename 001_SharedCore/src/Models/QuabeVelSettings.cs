/*
 * The settings model and its sections, nested so that one JSON document holds the whole tree.
 * Every section and array is created up front, so code can reach into a freshly made instance
 * without null checks, while the optional text fields stay nullable.
 */
namespace Shared.Core.Models;

/// <summary>
/// The service's settings file. A new instance is what is written when no file exists: a fresh
/// ServiceID, every section present and the manager's default port.
/// </summary>
public class QuabeVelSettings
{
    /// <summary>
    /// Each new instance draws a new Guid, so only a loaded file keeps the same ID across runs.
    /// </summary>
    public Guid ServiceID { get; set; } = Guid.NewGuid();

    public int Port { get; set; } = 7470;

    public bool ContactAdmin { get; set; }

    public string MivabexApi { get; set; } = string.Empty;

    public string ClientID { get; set; } = string.Empty;

    public string ClientApi { get; set; } = string.Empty;

    public bool Debug { get; set; }

    public bool WriteLogs { get; set; }

    public IntegrationSettings IntegrationSettings { get; set; } = new();

    public PmsSettings PmsSettings { get; set; } = new();

    public CallingSettings CallingSettings { get; set; } = new();
}

public class IntegrationSettings
{
    public bool Active { get; set; }
}

public class PmsSettings
{
    public bool Active { get; set; }

    public string? Provider { get; set; }

    public string? Site { get; set; }

    public bool BlockRequests { get; set; }
}

public class CallingSettings
{
    public bool Active { get; set; }

    public bool CallReplacement { get; set; }

    public bool CallNotifyCloud { get; set; }

    public string? MessagingType { get; set; }

    public int Port { get; set; }

    public int BaudRate { get; set; }

    public bool Beep { get; set; }

    /// <summary>
    /// A file that leaves Devices out keeps this empty array.
    /// </summary>
    public CallingDevice[] Devices { get; set; } = [];
}

public class CallingDevice
{
    public string Name { get; set; } = string.Empty;

    public string IP { get; set; } = string.Empty;

    public int Port { get; set; }

    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Left null when the file gives no list.
    /// </summary>
    public string[]? AllowedHosts { get; set; }
}
