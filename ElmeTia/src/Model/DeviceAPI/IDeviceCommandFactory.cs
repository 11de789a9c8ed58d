/*
 * Make methods only build commands; callers run them. For example, DeviceVersionCompatibility
 * calls MakeGetBehaviour(device).Execute<WrappedBehaviourConfigData>() and reads Body.behaviour
 * from the reply. Get commands take only their target, while update commands also take the content
 * to send.
 */
namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// Builds device commands over whichever connection the device has; each method picks its own
    /// preferred transport.
    /// </summary>
    public interface IDeviceCommandFactory
    {
        /// <summary>
        /// Hands a command built here back to the container.
        /// </summary>
        void Release(IDeviceCommand command);

        /// <summary>
        /// The serial and network overloads run GetInfo over a given connection instead of through
        /// a DeviceModel.
        /// </summary>
        IDeviceCommand MakeGetInfo(IDeviceSerialConnection connection);

        IDeviceCommand MakeGetInfo(DeviceNetworkConnection connection);

        IDeviceCommand MakeGetStorage(DeviceModel target);

        IDeviceCommand MakeGetBehaviour(DeviceModel target);

        IDeviceCommand MakeGetWifiNetworks(DeviceModel target);

        IDeviceCommand MakeGetWifi(DeviceModel target);

        /// <summary>
        /// Needs the device ID beside the serial connection; no DeviceModel is involved.
        /// </summary>
        IDeviceCommand MakeGetSessionKey(IDeviceSerialConnection connection, string deviceID);

        IDeviceCommand MakeUpdateLeds(DeviceModel target, LEDConfigData content);

        IDeviceCommand MakeUpdateSerial(DeviceModel target, bool isEnabled);

        IDeviceCommand MakeUpdateStorage(DeviceModel target, StorageConfigData content);

        IDeviceCommand MakeUpdateBehaviour(DeviceModel target, BehaviourConfigData content);

        /// <summary>
        /// Takes the wrapped Wifi data, while the LED, storage and behaviour updates take their
        /// config data unwrapped.
        /// </summary>
        IDeviceCommand MakeUpdateWifi(DeviceModel target, WrappedWifiConfigData content);

        /// <summary>
        /// Takes no content, so the caller does not choose the time that is sent.
        /// </summary>
        IDeviceCommand MakeUpdateTime(DeviceModel target);

        IDeviceCommand MakeRegisterListener(DeviceModel target, string ipAddress);

        IDeviceCommand MakeUpdateLogger(DeviceModel target, LoggerConfigData loggerConfigData);

        IDeviceCommand MakeResetLogger(DeviceModel target);

        IDeviceCommand MakeReset(DeviceModel target);

        IDeviceCommand MakeRemount(DeviceModel target);

        IDeviceCommand MakeUnmount(DeviceModel target);

        /// <summary>
        /// Serial only.
        /// </summary>
        IDeviceCommand MakeSetSFTPSSHKey(IDeviceSerialConnection connection);

        IDeviceCommand MakeFirmwareUpdate(DeviceModel target, FirmwareUpdateConfigData content);

        /// <summary>
        /// Serial only.
        /// </summary>
        IDeviceCommand MakeGenerateBasicAuthPassword(IDeviceSerialConnection connection);
    }
}
