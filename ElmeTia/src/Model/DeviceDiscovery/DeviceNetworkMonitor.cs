/*
 * Event payloads for the heartbeat monitor's callbacks: a discovered device carries its ID and IP
 * address as strings, and a lost device carries only its ID.
 */
using System;

namespace ElmeTia.Model.DeviceDiscovery
{
    public class DeviceLostEventArgs : EventArgs
    {
        public string DeviceID { get; }

        public DeviceLostEventArgs(string id)
        {
            DeviceID = id;
        }
    }

    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public string DeviceID { get; }
        public string IPAddress { get; }

        public DeviceDiscoveredEventArgs(string id, string ip)
        {
            DeviceID = id;
            IPAddress = ip;
        }
    }
}
