using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rssdp;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// Searches the LAN for devices over SSDP and matches them against the linked devices.
    /// </summary>
    public interface INetworkDeviceFinder : IDisposable
    {
        Action<DeviceDiscoveredEventArgs> DeviceAvailableCallback { get; set; }

        Action<DeviceLostEventArgs> DeviceUnavailableCallback { get; set; }

        Task<IEnumerable<DiscoveredSsdpDevice>> FindDevicesAsync();

        /// <summary>
        /// Keeps the found devices that match a linked, legal device and gives those a network
        /// connection.
        /// </summary>
        Task<List<DeviceModel>> FilterCompatibleNetworkDevices(
            IEnumerable<DiscoveredSsdpDevice> foundDevices,
            IEnumerable<DeviceModel> linkedDevices);

        void HandleDeviceConnectionFailed(string deviceID);
    }
}
