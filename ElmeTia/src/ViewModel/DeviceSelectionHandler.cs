/*
 * Stores the currently selected device in a plain settable property.
 */
namespace ElmeTia.ViewModel
{
    public class DeviceSelectionHandler : IDeviceSelectionHandler
    {
        public IDeviceViewModel SelectedDevice
        {
            get;
            set;
        }
    }
}
