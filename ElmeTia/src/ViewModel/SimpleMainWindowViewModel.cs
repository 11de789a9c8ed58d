/*
 * Main window view model that adds nothing to its base, passing the connection management view
 * model and the relay command manager through unchanged.
 */
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    public class SimpleMainWindowViewModel : MainWindowViewModel
    {
        public SimpleMainWindowViewModel(IManageMachineConnectionsViewModel manageMachineConnectionsViewModel, IRelayCommandManager relayCommandManager)
            : base(manageMachineConnectionsViewModel, relayCommandManager)
        {
        }
    }
}
