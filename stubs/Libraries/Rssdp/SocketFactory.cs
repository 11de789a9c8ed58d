// Stand-in for the Rssdp library, written from this program's calls.
// Covers: ISocketFactory and SocketFactory(string ipAddress), which makes the UDP sockets SSDP
// uses on one local address (an empty address means any).
using System;
using System.Net;
using System.Net.Sockets;

namespace Rssdp.Infrastructure
{
    /// <summary>
    /// Makes the sockets an <see cref="SsdpCommunicationsServer"/> sends and listens on.
    /// </summary>
    public interface ISocketFactory
    {
        /// <summary>
        /// A socket for sending multicast searches and receiving the unicast replies.
        /// </summary>
        Socket CreateUdpSocket(int localPort);

        /// <summary>
        /// A socket bound to the multicast port and joined to the group, to hear notifications.
        /// </summary>
        Socket CreateUdpMulticastSocket(IPAddress multicastAddress, int multicastTimeToLive, int localPort);
    }
}

namespace Rssdp
{
    using Rssdp.Infrastructure;

    /// <summary>
    /// Sockets on one local IPv4 address. Searches leave through that address's interface.
    /// </summary>
    public sealed class SocketFactory : ISocketFactory
    {
        private const int MulticastTimeToLive = 4;

        private readonly IPAddress localAddress;

        /// <summary>
        /// <paramref name="ipAddress"/> is a dotted IPv4 address; null or empty means any address.
        /// </summary>
        public SocketFactory(string ipAddress)
        {
            localAddress = string.IsNullOrEmpty(ipAddress) ? IPAddress.Any : IPAddress.Parse(ipAddress);
        }

        public Socket CreateUdpSocket(int localPort)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, MulticastTimeToLive);
                if (!localAddress.Equals(IPAddress.Any))
                {
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
                }
                socket.Bind(new IPEndPoint(localAddress, localPort));
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Bound to any address, since multicast datagrams carry the group as their destination;
        /// the group is joined on this factory's interface. Address reuse lets one such socket
        /// exist per adapter.
        /// </summary>
        public Socket CreateUdpMulticastSocket(IPAddress multicastAddress, int multicastTimeToLive, int localPort)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, multicastTimeToLive);
                socket.Bind(new IPEndPoint(IPAddress.Any, localPort));
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                    new MulticastOption(multicastAddress, localAddress));
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }
}
