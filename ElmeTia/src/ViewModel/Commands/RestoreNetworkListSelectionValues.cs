/*
 * Immutable argument for RestoreNetworkListSelectionCommand, pairing the setup context to update
 * with the network list to choose from.
 */
using System.Collections.Generic;

namespace ElmeTia.ViewModel.Commands
{
    public class RestoreNetworkListSelectionValues
    {
        public IDeviceSetupContext DeviceSetupContext { get; }
        public IEnumerable<NetworkInformationViewModel> Networks { get; }

        public RestoreNetworkListSelectionValues(IDeviceSetupContext deviceSetupContext, IEnumerable<NetworkInformationViewModel> networks)
        {
            DeviceSetupContext = deviceSetupContext;
            Networks = networks;
        }
    }
}
