using System;
using System.Collections.Generic;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// Reports a device as available on its first event and as lost when no event arrives within
    /// the heartbeat timeout.
    /// </summary>
    public interface IDeviceHeartbeatMonitor
    {
        Action<DeviceDiscoveredEventArgs> DeviceAvailableCallback { get; set; }

        Action<DeviceLostEventArgs> DeviceUnavailableCallback { get; set; }

        /// <summary>
        /// Drops the timers of devices that are not in the list.
        /// </summary>
        void SynchronizeCache(IEnumerable<DeviceModel> discoveredDevices);

        void HandleDeviceConnectionFailed(string deviceID);

        /// <summary>
        /// Shaped as a device listener event handler so it can subscribe to every device event.
        /// </summary>
        void HandleDeviceHeartbeat(object sender, DeviceEventData eventData);

        void PauseTimeout(string deviceID);

        void UnpauseTimeout(string deviceID);
    }
}
