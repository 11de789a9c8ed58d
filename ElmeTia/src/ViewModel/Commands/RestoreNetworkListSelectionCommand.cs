/*
 * Keeps the network list and the setup context in agreement. The first network already flagged
 * IsSelected is kept. Failing that, the first network is flagged and chosen. The result is written
 * to the context's SelectedNetwork, and it is null when the list is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElmeTia.ViewModel.Commands
{
    public class RestoreNetworkListSelectionCommand : RelayCommand<RestoreNetworkListSelectionValues>
    {
        public RestoreNetworkListSelectionCommand()
        {
            execute = RestoreNetworkListSelection;
        }

        private void RestoreNetworkListSelection(RestoreNetworkListSelectionValues values)
        {
            IEnumerable<NetworkInformationViewModel> networks = values.Networks;
            // When several networks are flagged, the first one wins and the rest keep their flags.
            NetworkInformationViewModel selectedNetwork = networks.FirstOrDefault(network => network.IsSelected);
            if (selectedNetwork == null)
            {
                selectedNetwork = networks.FirstOrDefault();
                if (selectedNetwork != null)
                {
                    selectedNetwork.IsSelected = true;
                }
            }

            values.DeviceSetupContext.SelectedNetwork = selectedNetwork;
        }
    }
}
