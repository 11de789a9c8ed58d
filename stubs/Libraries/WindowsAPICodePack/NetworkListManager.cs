// Stand-in for the Microsoft.WindowsAPICodePack library, written from this program's calls: the
// operating system's network list, read on Windows through the Network List Manager COM object.
// Elsewhere there is no such object and the list is empty.
// Covers: NetworkListManager.GetNetworkConnections(), NetworkConnection (AdapterId, Network) and
// Network (Name).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// The connections of network adapters to named networks (such as a Wi-Fi SSID), as the
    /// operating system lists them.
    /// </summary>
    public static class NetworkListManager
    {
        private static readonly Guid NetworkListManagerClassId = new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B");

        /// <summary>
        /// Each network connection's adapter id and its network's name, from the Network List
        /// Manager; empty where the operating system has none (not Windows).
        /// </summary>
        public static IEnumerable<NetworkConnection> GetNetworkConnections()
        {
            var connections = new List<NetworkConnection>();
            if (!OperatingSystem.IsWindows())
            {
                return connections;
            }
            var manager = (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(NetworkListManagerClassId));
            var enumerator = manager.GetNetworkConnections();
            var next = new INetworkConnection[1];
            while (enumerator.Next(1, next, out uint fetched) == 0 && fetched == 1)
            {
                connections.Add(new NetworkConnection(next[0].GetAdapterId(), new Network(next[0].GetNetwork().GetName())));
            }
            return connections;
        }

        // The Network List Manager's interfaces (netlistmgr.h), declared up to the last method
        // called here, in their vtable order.
        [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetworkListManager
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object GetNetworks(int flags);
            INetwork GetNetwork(Guid networkId);
            IEnumNetworkConnections GetNetworkConnections();
        }

        [ComImport, Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface IEnumNetworkConnections
        {
            object NewEnum { [return: MarshalAs(UnmanagedType.Interface)] get; }
            [PreserveSig]
            int Next(uint count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] INetworkConnection[] connections, out uint fetched);
        }

        [ComImport, Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetworkConnection
        {
            INetwork GetNetwork();
            bool IsConnectedToInternet { get; }
            bool IsConnected { get; }
            int GetConnectivity();
            Guid GetConnectionId();
            Guid GetAdapterId();
        }

        [ComImport, Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetwork
        {
            string GetName();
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
