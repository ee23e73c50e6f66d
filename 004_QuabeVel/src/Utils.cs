/*
 * Gathers host facts once at construction and computes two more on demand: the subnet broadcast
 * address and machine uptime. The facts are the executing assembly's version, the local IPv4
 * address the OS picks for a route to the probe address, and every address DNS returns for the
 * host name.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace QuabeVel;

public sealed class Utils
{
    private readonly ILogger<Utils> _log;
    private readonly string _probeAddress;
    public string AssemblyVersion { get; private set; }
    public IPAddress HostIPAddress { get; private set; }
    public string[] HostIPAddresses { get; private set; }
    /// <summary>
    /// The address probed to learn this host's own comes from the host's configuration
    /// ("ProbeAddress" on the command line or in the environment), 8.8.8.8 when unset.
    /// </summary>
    public Utils(ILogger<Utils> log, IConfiguration configuration)
    {
        _log = log;
        _probeAddress = configuration["ProbeAddress"] ?? "8.8.8.8";
        AssemblyVersion = GetAssemblyFileVersion();
        // _probeAddress must already be assigned here because GetHostIpAddress connects to it, and
        // _log must be set before GetAssemblyFileVersion because its catch block logs.
        HostIPAddress = GetHostIpAddress();
        HostIPAddresses = GetHostIpAddresses();
    }
    public IPAddress? GetBroadcastAddress()
    {
        var hostIpAddress = GetHostIpAddress();

        IPAddress? subnetMask = null;

        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            var ipProps = ni.GetIPProperties();
            foreach (UnicastIPAddressInformation addr in ipProps.UnicastAddresses)
            {
                if (addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                    hostIpAddress.Equals(addr.Address))
                {
                    // If several interfaces carry the same address, the mask of the last one found
                    // is kept.
                    subnetMask = addr.IPv4Mask;
                }
            }
        } 
        
        if (hostIpAddress == null || subnetMask == null)
            return IPAddress.Broadcast;

        byte[] ipBytes = hostIpAddress.GetAddressBytes();
        byte[] maskBytes = subnetMask.GetAddressBytes();

        if (ipBytes.Length != maskBytes.Length)
            throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

        byte[] broadcastBytes = new byte[ipBytes.Length];
        for (int i = 0; i < broadcastBytes.Length; i++)
        {
            broadcastBytes[i] = (byte)(ipBytes[i] | (maskBytes[i] ^ 255));
        }

        return new IPAddress(broadcastBytes);
    }

    private string GetAssemblyFileVersion()
    {
        try
        {
            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Assembly.ToString gives the full name "Name, Version=x.y.z.w, Culture=...,
            // PublicKeyToken=...", so the second comma-separated field is the assembly version,
            // not a file version attribute; a name without that field throws and the catch returns
            // an empty string.
            var versionPhrase = executingAssembly.ToString().Split(",")[1].Trim();
            if (versionPhrase is null) return string.Empty;
            return versionPhrase.Replace("Version=", "");
        }
        catch (Exception ex)
        {
            _log.LogError($"Exception whilst trying to ascertain fileversion information. Exception: {ex}.");
            return string.Empty;
        }
    }
    private string[] GetHostIpAddresses()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        return host.AddressList
            .Select(ip => ip.ToString())
            .ToArray();
    }
    private IPAddress? GetHostIpAddress()
    {
        using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);

        // Connecting a UDP socket sends no packet; it only makes the OS choose a route and a local
        // endpoint, whose address is read back below.
        socket.Connect(_probeAddress, 65530); // Just a trick to get the local IP
        if (socket.LocalEndPoint is not IPEndPoint endPoint || endPoint.Address is null)
            return null;

        return endPoint.Address;
    }
    public string GetServiceUptime()
    {
        using var pc = new PerformanceCounter("System", "System Up Time");
        // The first NextValue call primes the counter and its result is discarded; the second is
        // read as seconds since boot, so 90061 becomes "1.01:01:01".
        pc.NextValue();
        return TimeSpan.FromSeconds(pc.NextValue()).ToString();
    }
}
