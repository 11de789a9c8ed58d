/*
 * Test command that turns hold-all mode off, which closes every held connection whose MAC is not
 * on the hold list, then logs the change.
 */
using ElmeTia.Model.Happy;
using ElmeTia.Utilities;
using ElmeTia.Logging;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class HappyMachineHoldConnectionsOffCommand : RelayCommand<object>
    {
        private readonly IHappyMachineConnections happyMachineConnections;

        public HappyMachineHoldConnectionsOffCommand(IHappyMachineConnections happyMachineConnections)
        {
            this.happyMachineConnections = happyMachineConnections;
            execute = SetDiscoveryMode;
        }

        private void SetDiscoveryMode(object o)
        {
            happyMachineConnections.SetHoldMachineConnections(false);
            Log.Debug("Happy Machine Discovery Mode: Off");
        }
    }
}
