using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// Local network adapters and the address to use for reaching a device or client.
    /// </summary>
    public interface INetworkAdapterManager : IDisposable
    {
        /// <summary>
        /// Raised when the list of local adapter addresses changes.
        /// </summary>
        event AdaptersChangedEventHandler AdaptersChanged;

        List<string> GetAdapterIPs();

        List<string> GetBroadcastAdapterIPs();

        List<NetworkInterface> GetNetworkInterfaces();

        string GetBestAdapterIPForDevice(DeviceModel device, string wifiSSID = null);

        string GetBestAdapterIPForClient(string clientIP);
    }
}
