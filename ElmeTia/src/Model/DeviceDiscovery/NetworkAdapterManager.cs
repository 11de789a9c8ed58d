/*
 * Finds local IPv4 adapter addresses for reaching devices and reports when they change. An adapter
 * qualifies when it is up, has a gateway and has a non-loopback IPv4 unicast address;
 * GetAdapterIPInformation and GetNetworkInterfaces apply that filter, and the other lookups build
 * on them. GetBestAdapterIPForDevice tries a subnet match or configured adapter, then a Wi-Fi
 * network name, then the first sorted adapter IP. An address-change subscription, removed in
 * Dispose, raises AdaptersChanged only when the sorted IP list differs from the last one raised.
 */
using Microsoft.WindowsAPICodePack.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ElmeTia.Logging;

namespace ElmeTia.Model.DeviceDiscovery
{
    public class AdaptersChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Sorted list from GetAdapterIPs; it holds a single empty string when no adapter
        /// qualifies.
        /// </summary>
        public List<string> AdapterIPs;

        public AdaptersChangedEventArgs(List<string> adapterIPs)
        {
            AdapterIPs = adapterIPs;
        }
    }

    public class DevicePortChangedArgs : EventArgs
    {
        public List<string> SerialPorts { get; private set; }
        public PortChangedEventType EventType { get; private set; }

        public DevicePortChangedArgs(PortChangedEventType eventType, List<string> serialPorts)
        {
            EventType = eventType;
            SerialPorts = serialPorts;
        }
    }

    internal static class NetworkInterfaceExtensions
    {
        /// <summary>
        /// Turns the interface Id into a Guid so it can be compared with NetworkListManager adapter
        /// IDs; Guid.Parse throws FormatException for an Id not in a GUID format.
        /// </summary>
        public static Guid GetGuid(this NetworkInterface networkInterface)
        {
            return Guid.Parse(networkInterface.Id);
        }
    }

    public class NetworkAdapterManager : INetworkAdapterManager
    {
        private readonly IApplicationSettingsProvider settings;
        /// <summary>
        /// Last list passed to AdaptersChanged. It starts empty, and GetAdapterIPs never returns an
        /// empty list, so the first address change always raises the event.
        /// </summary>
        private List<string> adapterIPCache;

        public event AdaptersChangedEventHandler AdaptersChanged;

        public NetworkAdapterManager(IApplicationSettingsProvider settings)
        {
            this.settings = settings;
            // NetworkChange.NetworkAddressChanged is static, so this subscription keeps the
            // manager reachable until Dispose removes it.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkAddressChangedHandler);
            adapterIPCache = new List<string>();
        }

        public void Dispose()
        {
            // Removal works because a new delegate to the same method and target compares equal to
            // the subscribed one.
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkAddressChangedHandler);
        }

        public List<string> GetAdapterIPs()
        {
            var validAdapters = GetAdapterIPInformation();
            var adapterIPs = validAdapters.Select(ipInfo => ipInfo.Address.ToString()).ToList();

            // An empty result becomes one empty string, so callers always get at least one entry.
            if (adapterIPs.Count == 0)
                adapterIPs.Add(string.Empty);

            // Sorting fixes the order, so the change check in NetworkAddressChangedHandler
            // compares contents, not enumeration order.
            adapterIPs.Sort();
            return adapterIPs;
        }

        public List<string> GetBroadcastAdapterIPs()
        {
            var validAdapters = GetAdapterIPInformation();
            var broadcastIPs = validAdapters.Select(adapterInfo => GetBroadcastAddressForAdapter(adapterInfo.Address, adapterInfo.IPv4Mask));
            // With no qualifying adapter, falls back to the limited broadcast address
            // 255.255.255.255.
            return broadcastIPs.Any() ? broadcastIPs.ToList() : new List<string>() { "255.255.255.255" };
        }

        public List<NetworkInterface> GetNetworkInterfaces()
        {
            var networkInterfaces = new List<NetworkInterface>();
            var networkAdapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkAdapter in networkAdapters)
            {
                var adapterProperties = networkAdapter.GetIPProperties();

                // Use only adapters that are up, have a gateway address and unicast IPv4 addresses.
                if (networkAdapter.OperationalStatus == OperationalStatus.Up &&
                    adapterProperties.GatewayAddresses.Count > 0)
                {
                    // An adapter is added once for each qualifying address, so one with two IPv4
                    // addresses appears twice; callers that take the first match are unaffected.
                    foreach (var ipInfo in adapterProperties.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork &&
                            !IPAddress.IsLoopback(ipInfo.Address))
                        { 
                            networkInterfaces.Add(networkAdapter);
                        }
                    }
                }
            }
            return networkInterfaces;
        }

        public string GetBestAdapterIPForDevice(DeviceModel device, string wifiSSID = null)
        {
            if (device.NetworkConnection != null)
            {
                // Tried first: an adapter on the device's own subnet, or the configured adapter.
                var adapterIP = GetBestAdapterIPForClient(device.NetworkConnection.IPAddress);
                if (!string.IsNullOrEmpty(adapterIP))
                    return adapterIP;
            }

            // An explicit wifiSSID wins over the device's stored SSID. The device's SSID is used
            // only when the argument is null, so passing an empty string skips the Wi-Fi step.
            if (!string.IsNullOrEmpty(device.NetworkSSID) && wifiSSID == null)
                wifiSSID = device.NetworkSSID;

            if (!string.IsNullOrEmpty(wifiSSID))
            {
                var adapterIP = GetIPAddressForWifiSSID(wifiSSID);
                if (!string.IsNullOrEmpty(adapterIP))
                    return adapterIP;
            }

            // GetAdapterIPs returns at least one sorted entry, so this picks the lowest IP string,
            // or the empty string when no adapter qualifies.
            var adapterIPs = GetAdapterIPs();
            if (adapterIPs.Count >= 1)
                return adapterIPs.First();
     
            Log.Error($"Failed to find a suitable network adapter IP for device (Tag {device.ID})");
            return null;
        }

        public string GetBestAdapterIPForClient(string clientIP)
        {
            if (string.IsNullOrEmpty(clientIP))
                return null;

            // A configured adapter description overrides subnet matching. Its first IPv4 address
            // is returned whatever network the client is on, as long as the adapter passes the
            // GetNetworkInterfaces filter.
            if (!string.IsNullOrEmpty(settings.SelectedAdapterDescription))
            { 
                var selectedInterface = GetInterfaceByDescription(settings.SelectedAdapterDescription);
                if (selectedInterface != null)
                {
                    var ipString = GetIPv4AddressStringFromInterface(selectedInterface);
                    if (!String.IsNullOrEmpty(ipString))
                        return ipString;
                }
            }

            var validAdapters = GetAdapterIPInformation();
            if (!validAdapters.Any())
                return null;

            // Go through the list of network adapters and find the IP that is on the same network as the client
            foreach (var adapterInfo in validAdapters)
            {
                if (IsIPv4AddressOnNetwork(adapterInfo.Address, IPAddress.Parse(clientIP), adapterInfo.IPv4Mask))
                    return adapterInfo.Address.ToString();
            }

            return null;
        }

        private NetworkInterface GetInterfaceByDescription(string adapterDescription)
        {
            var networkInterfaces = GetNetworkInterfaces();
            // Only interfaces passing the up, gateway and IPv4 filter are searched, so a
            // configured adapter that is down yields null.
            return networkInterfaces.FirstOrDefault(networkInterface => networkInterface.Description == adapterDescription);
        }

        private string GetIPv4AddressStringFromInterface(NetworkInterface networkInterface)
        {
            if (networkInterface == null)
                return null;

            var ipProperties = networkInterface.GetIPProperties();
            foreach (var address in ipProperties.UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    return address.Address.ToString();
            }
            return null;
        }

        private string GetIPAddressForWifiSSID(string wifiSSID)
        {
            var networkInterfaces = GetNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                var network = GetNetworkFromInterface(networkInterface);
                // The network name is compared with the SSID by exact, case-sensitive match, and
                // the first matching interface is used.
                if (network != null && network.Name == wifiSSID)
                {
                    return GetIPv4AddressStringFromInterface(networkInterface);
                }
            }
            return null;
        }

        public Network GetNetworkFromInterface(NetworkInterface networkInterface)
        {
            // Looks up the connection whose adapter ID equals this interface's GUID; the result is
            // null when NetworkListManager lists no connection for it.
            return NetworkListManager.GetNetworkConnections().FirstOrDefault(conn => conn.AdapterId == networkInterface.GetGuid())?.Network;
        }

        private List<UnicastIPAddressInformation> GetAdapterIPInformation()
        {
            var validAdapterInfo = new List<UnicastIPAddressInformation>();
            var networkAdapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkAdapter in networkAdapters)
            {
                var adapterProperties = networkAdapter.GetIPProperties();

                // Use only adapters that are up, have a gateway address and unicast IPv4 addresses.
                if (networkAdapter.OperationalStatus == OperationalStatus.Up &&
                    adapterProperties.GatewayAddresses.Count > 0)
                {
                    foreach (var ipInfo in adapterProperties.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipInfo.Address))
                            validAdapterInfo.Add(ipInfo);
                    }
                }
            }

            return validAdapterInfo;
        }

        private void NetworkAddressChangedHandler(object sender, EventArgs e)
        {
            // Runs whenever the platform reports an address change; a recomputed list equal to the
            // cached one raises nothing.
            var currentAdapterIPs = GetAdapterIPs();

            // Only notify if the list has changed.
            if (AdapterIPsHaveChanged(currentAdapterIPs, adapterIPCache))
            {
                // The cache is replaced before the event is raised, and handlers receive the same
                // list instance that is now cached.
                adapterIPCache = currentAdapterIPs;
                AdaptersChanged?.Invoke(this, new AdaptersChangedEventArgs(currentAdapterIPs));
            }
        }

        private bool AdapterIPsHaveChanged(IList<string> newIPs, IList<string> oldIPs)
        {
            return !newIPs.SequenceEqual(oldIPs);
        }

        private string GetBroadcastAddressForAdapter(IPAddress address, IPAddress subnetMask)
        {
            // This generates a broadcast address for a specific network interface, using its IP address
            // and subnet mask (if retrievable).
            if (subnetMask == null)
            { 
                var adapterAddressBytes = address.GetAddressBytes();
                adapterAddressBytes[adapterAddressBytes.Length - 1] = 255;
                return new IPAddress(adapterAddressBytes).ToString();
            }

            var subnetMaskBytes = subnetMask.GetAddressBytes();
            var addressBytes = address.GetAddressBytes();
            var broadcastAddressBytes = new byte[addressBytes.Length];

            for (var i = 0; i < addressBytes.Length; i++)
            {
                broadcastAddressBytes[i] = (byte)(addressBytes[i] | ~subnetMaskBytes[i]);
            }

            return new IPAddress(broadcastAddressBytes).ToString();
        }

        private bool IsIPv4AddressOnNetwork(IPAddress networkAddr, IPAddress address, IPAddress mask)
        {
            try
            {
                var addr = address.GetAddressBytes();
                var ntmask = mask.GetAddressBytes();
                var network = networkAddr.GetAddressBytes();

                // Compares the first four bytes under the mask; byte arrays shorter than four
                // raise IndexOutOfRangeException, which is reported as not on the network.
                return (network[0] & ntmask[0]) == (addr[0] & ntmask[0]) &&
                       (network[1] & ntmask[1]) == (addr[1] & ntmask[1]) &&
                       (network[2] & ntmask[2]) == (addr[2] & ntmask[2]) &&
                       (network[3] & ntmask[3]) == (addr[3] & ntmask[3]);
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }
    }
}
