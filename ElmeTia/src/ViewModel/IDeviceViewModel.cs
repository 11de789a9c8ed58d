using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using System;
using System.Collections.Generic;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Extends IMachineConnectionViewModel with the DeviceModel and device-only settings.
    /// IViewModel, ISelectable and IDisposable are already inherited through
    /// IMachineConnectionViewModel, so listing them again changes nothing.
    /// </summary>
    public interface IDeviceViewModel : IMachineConnectionViewModel, IViewModel, ISelectable, IDisposable
    {
        DeviceModel Model { get; }
        WifiAuth SecurityType { get; }
        string MachineStatus { get; }
        int MemorySize { get; }
        bool AutoDeletionEnabled { get; }
        bool AutoDeletionOnPull { get; }
        string OutputFolder { get; }
        bool SerialEnabled { get; }
        IDeviceSerialConnection SerialConnection { get; }
        DeviceNetworkConnection NetworkConnection { get; }

        /// <summary>
        /// Retrieves available Wifi networks known to the device.
        /// </summary>
        /// <param name="commandFactory">A concrete implementation of a DeviceCommandFactory.</param>
        /// <returns>A list of WifiNetworkDatas detailing available networks.</returns>
        IEnumerable<WifiNetworkData> GetAvailableNetworks(IDeviceCommandFactory commandFactory);
    }
}
