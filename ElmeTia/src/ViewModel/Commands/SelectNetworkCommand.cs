/*
 * Sets the context's SelectedNetwork directly to the given network without touching any IsSelected
 * flag. A null network is passed through as given.
 */
namespace ElmeTia.ViewModel.Commands
{
    public class SelectNetworkCommand : RelayCommand<SelectNetworkValues>
    {
        public SelectNetworkCommand()
        {
            execute = SelectCustomNetwork;
        }

        private void SelectCustomNetwork(SelectNetworkValues values)
        {
            values.DeviceSetupContext.SelectedNetwork = values.Network;
        }
    }
}
