// Stand-in for the Microsoft.WindowsAPICodePack library, written from this program's calls: a
// stand-in of the operating system's network list (Network List Manager).
// Covers: NetworkListManager.GetNetworkConnections(), NetworkConnection (AdapterId, Network) and
// Network (Name).
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// The connections of network adapters to named networks (such as a Wi-Fi SSID), as the
    /// operating system lists them.
    /// </summary>
    public static class NetworkListManager
    {
        /// <summary>
        /// .NET exposes the adapters but not the network each one is connected to or that
        /// network's name, and this stand-in uses nothing beyond .NET; so it has no connection to
        /// report and the list is empty.
        /// </summary>
        public static IEnumerable<NetworkConnection> GetNetworkConnections()
        {
            return Array.Empty<NetworkConnection>();
        }
    }

    /// <summary>
    /// One adapter's connection to a network.
    /// </summary>
    public sealed class NetworkConnection
    {
        public NetworkConnection(Guid adapterId, Network network)
        {
            AdapterId = adapterId;
            Network = network;
        }

        /// <summary>
        /// The adapter's id, as <see cref="System.Net.NetworkInformation.NetworkInterface.Id"/>
        /// gives it on Windows.
        /// </summary>
        public Guid AdapterId { get; }

        public Network Network { get; }
    }

    /// <summary>
    /// A network the machine is connected to.
    /// </summary>
    public sealed class Network
    {
        public Network(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The network's name; for Wi-Fi, its SSID.
        /// </summary>
        public string Name { get; }
    }
}
