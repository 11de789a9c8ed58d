using System;
using System.Collections.Generic;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// Watches the device's serial ports being plugged in and removed.
    /// </summary>
    public interface ISerialDeviceFinder : IDisposable
    {
        event EventHandler<DevicePortChangedArgs> DevicePortChanged;

        List<string> ConnectedDevicePorts { get; }
    }
}
