/*
 * Clears the device under setup by passing null to the context's ReplaceDeviceVM.
 */
namespace ElmeTia.ViewModel.Commands
{
    public class ClearSelectedDeviceCommand : RelayCommand<IDeviceSetupContext>
    {
        public ClearSelectedDeviceCommand()
        {
            execute = ClearSelection;
        }

        private void ClearSelection(IDeviceSetupContext deviceSetupContext)
        {
            deviceSetupContext.ReplaceDeviceVM(null);
        }
    }
}
