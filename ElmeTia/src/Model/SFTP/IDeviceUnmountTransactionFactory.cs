/*
 * Pairs creating an unmount transaction for a device with destroying it later.
 */
namespace ElmeTia.Model.SFTP
{
    public interface IDeviceUnmountTransactionFactory
    {
        DeviceUnmountTransaction Create(DeviceModel device);

        void Destroy(DeviceUnmountTransaction deviceUnmountTransaction);
    }
}
