/*
 * Immutable pair of device options and chosen network, read by ApplyDeviceSetupCommand to check
 * the name and to build the Wi-Fi and setup config values.
 */
namespace ElmeTia.ViewModel.Commands
{
    public class DeviceSetupValues
    {
        public IDeviceOptionsViewModel DeviceOptionsVM { get; }
        public NetworkInformationViewModel Network { get; }

        public DeviceSetupValues(IDeviceOptionsViewModel deviceOptionsViewModel, NetworkInformationViewModel network)
        {
            DeviceOptionsVM = deviceOptionsViewModel;
            Network = network;
        }
    }
}
