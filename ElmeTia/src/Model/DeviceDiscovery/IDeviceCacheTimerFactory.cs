namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// Implemented by the container (typed factory). Timers from Create are passed back to Destroy
    /// to release them.
    /// </summary>
    public interface IDeviceCacheTimerFactory
    {
        DeviceCacheTimer Create(string deviceID);

        void Destroy(DeviceCacheTimer timer);
    }
}
