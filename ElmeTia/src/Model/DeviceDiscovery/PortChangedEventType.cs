/*
 * Whether a device serial port appeared or went away.
 */
namespace ElmeTia.Model.DeviceDiscovery
{
    public enum PortChangedEventType
    {
        Insertion,
        Removal
    }
}
