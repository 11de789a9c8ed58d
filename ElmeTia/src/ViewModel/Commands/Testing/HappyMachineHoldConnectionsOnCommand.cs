/*
 * Test command that turns hold-all mode on, so machines identified afterwards stay connected,
 * which also raises HoldConnectionsRequested, then logs the change.
 */
using ElmeTia.Model.Happy;
using ElmeTia.Utilities;
using ElmeTia.Logging;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class HappyMachineHoldConnectionsOnCommand : RelayCommand<object>
    {
        private readonly IHappyMachineConnections happyMachineConnections;

        public HappyMachineHoldConnectionsOnCommand(IHappyMachineConnections happyMachineConnections)
        {
            this.happyMachineConnections = happyMachineConnections;
            execute = SetDiscoveryMode;
        }

        private void SetDiscoveryMode(object o)
        {
            happyMachineConnections.SetHoldMachineConnections(true);
            Log.Debug("Happy Machine Discovery Mode: On");
        }
    }
}
