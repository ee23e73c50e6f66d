/*
 * A plain holder of host and client details, almost all kept as text; each string starts empty
 * rather than null, so an unfilled field serialises as an empty string.
 */
namespace Shared.Core.Models;

/// <summary>
/// Describes this client and host in every call-home.
/// </summary>
public class ClientInfo
{
    public string ServiceType { get; set; } = string.Empty;

    public string Client { get; set; } = string.Empty;

    public string Site { get; set; } = string.Empty;

    public string HostName { get; set; } = string.Empty;

    public string Ip { get; set; } = string.Empty;

    public string ExternalIp { get; set; } = string.Empty;

    public string LocalDate { get; set; } = string.Empty;

    public string LocalTime { get; set; } = string.Empty;

    public string TimeZone { get; set; } = string.Empty;

    public string UpTime { get; set; } = string.Empty;

    public Guid ServiceID { get; set; }
}
