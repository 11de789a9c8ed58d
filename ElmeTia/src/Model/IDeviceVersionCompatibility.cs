/*
 * Checks a device option and handles firmware version changes, given old and new version strings
 * for updates and for inserted serial devices.
 */
using ElmeTia.Model.Brother.SNMP;

namespace ElmeTia.Model
{
    public interface IDeviceVersionCompatibility
    {
        bool HasHDDCompatibilityOption(DeviceModel device);
        bool HandleFirmwareUpdateStatus(DeviceModel device, string oldFirmwareVersion, string newFirmwareVersion);
        void HandleSerialDeviceInserted(DeviceModel serialDevice, string oldFirmwareVersion, string newFirmwareVersion);
    }
}
