/*
 * Value-type pair of a UdpClient and its endpoint; copies share the client.
 */
using System.Net;
using System.Net.Sockets;

namespace QuabeVel.Workers
{
    public struct UdpState
    {
        public UdpClient UdpClient;
        public IPEndPoint IpEndpoint;
    }
}
