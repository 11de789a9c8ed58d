using System;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
    /// <summary>
    /// Handles what differs between firmware versions: the end of a firmware update and the
    /// options a device's firmware offers.
    /// </summary>
    public class DeviceVersionCompatibility : IDeviceVersionCompatibility
    {
        private readonly IDeviceUpdateTaskHandler updateTaskHandler;
        private readonly IDeviceCommandFactory commandFactory;

        public DeviceVersionCompatibility(IDeviceUpdateTaskHandler updateTaskHandler, IDeviceCommandFactory commandFactory)
        {
            this.updateTaskHandler = updateTaskHandler;
            this.commandFactory = commandFactory;
        }

        /// <summary>
        /// Firmware with the option reports hddCompatibilityMode in its behaviour configuration,
        /// as InitializeBasicDeviceDataCommand reads it. A device that cannot be asked has none.
        /// </summary>
        public bool HasHDDCompatibilityOption(DeviceModel device)
        {
            try
            {
                var behaviour = commandFactory.MakeGetBehaviour(device).Execute<WrappedBehaviourConfigData>().Body.behaviour;
                return behaviour.hddCompatibilityMode != null;
            }
            catch (Exception e)
            {
                Log.Exception(e, $"Failed to read the behaviour of device (Tag {device.ID})");
                return false;
            }
        }

        /// <summary>
        /// An update in progress has finished when the device comes back with another firmware
        /// version: IsUpdating is cleared and UpdateComplete raised for the device. Returns true
        /// in that case.
        /// </summary>
        public bool HandleFirmwareUpdateStatus(DeviceModel device, string oldFirmwareVersion, string newFirmwareVersion)
        {
            if (!device.IsUpdating || oldFirmwareVersion == newFirmwareVersion)
            {
                return false;
            }

            Log.Info($"Device (Tag {device.ID}) updated from firmware {oldFirmwareVersion} to {newFirmwareVersion}");
            device.IsUpdating = false;
            updateTaskHandler.InvokeUpdateComplete(device.ID);
            return true;
        }

        /// <summary>
        /// A device plugged in over USB goes on to HandleFirmwareUpdateStatus like a network one;
        /// here its firmware change is only recorded.
        /// </summary>
        public void HandleSerialDeviceInserted(DeviceModel serialDevice, string oldFirmwareVersion, string newFirmwareVersion)
        {
            if (oldFirmwareVersion != newFirmwareVersion)
            {
                Log.Info($"Serial device (Tag {serialDevice.ID}) has firmware {newFirmwareVersion}, was {oldFirmwareVersion}");
            }
        }
    }
}
