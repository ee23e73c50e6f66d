namespace Shared.Core.Models;

/// <summary>
/// One running service as the services and the manager window know it.
/// </summary>
public class MivabexService
{
    public Guid ID { get; set; }

    public string SoftwareVersion { get; set; } = string.Empty;

    public DateTime StartedAt { get; set; }

    public string[] Functions { get; set; } = [];

    public string OsVersion { get; set; } = string.Empty;

    public string MachineName { get; set; } = string.Empty;

    public string[] HostIpAddresses { get; set; } = [];

    public int Port { get; set; }

    public string IP { get; set; } = string.Empty;

    public bool PrimaryService { get; set; }

    public QuabeVelSettings Settings { get; set; } = new();
}
