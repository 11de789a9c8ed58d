/*
 * Immutable argument for SelectNetworkCommand, pairing the setup context with the network to set
 * as selected.
 */
namespace ElmeTia.ViewModel.Commands
{
    public class SelectNetworkValues
    {
        public IDeviceSetupContext DeviceSetupContext { get; }
        public NetworkInformationViewModel Network { get; }

        public SelectNetworkValues(IDeviceSetupContext deviceSetupContext, NetworkInformationViewModel network)
        {
            DeviceSetupContext = deviceSetupContext;
            Network = network;
        }
    }
}
