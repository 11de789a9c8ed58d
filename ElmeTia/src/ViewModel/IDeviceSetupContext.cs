using ElmeTia.Model;
using System;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// API for the logic relating to setting up a new device.
    /// </summary>
    public interface IDeviceSetupContext : IViewModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Checks whether any unconfigured device is connected.
        /// </summary>
        bool AnyUnconfiguredDevicesConnected { get; set; }

        /// <summary>
        /// Checks whether multiple unconfigured devices are connected
        /// </summary>
        bool MultipleUnconfiguredDevicesConnected { get; set; }

        /// <summary>
        /// Gets or sets the unconfigured device.
        /// </summary>
        UnconfiguredDeviceData SelectedUnconfiguredDevice { get; set; }

        /// <summary>
        /// Gets a device ViewModel for the context in which to perform configuration engine logic.
        /// </summary>
        IDeviceViewModel DeviceVM { get; }

        /// <summary>
        /// Gets the network to connect the configuration engine to. SSID and security protocol.
        /// </summary>
        NetworkInformationViewModel SelectedNetwork { get; set; }

        /// <summary>
        /// Replaces the device ViewModel and associated DeviceModel with a new one.
        /// Performs necessary clean up of the existing device entries.
        /// </summary>
        /// <param name="device">The new DeviceModel to make the basis for the context-wide device.</param>
        void ReplaceDeviceVM(DeviceModel device);
    }
}
