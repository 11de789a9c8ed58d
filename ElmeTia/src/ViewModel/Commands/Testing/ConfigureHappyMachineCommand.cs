/*
 * Turns a discovered Happy machine into a HappyMachine marked Connected and adds it to the machine
 * manager.
 */
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class ConfigureHappyMachineCommand : RelayCommand<DiscoveredHappyMachine>
    {
        private readonly IHappyMachineManager happyMachineManager;

        public ConfigureHappyMachineCommand(IHappyMachineManager happyMachineManager)
        {
            this.happyMachineManager = happyMachineManager;
            execute = Configure;
            canExecute = HasParam;
        }

        private void Configure(DiscoveredHappyMachine happyMachine)
        {
            // Name, MAC, IP, needle count and model come from the discovery result. The other
            // arguments are fixed, and the output file type starts empty.
            HappyMachine newMachine = new HappyMachine(happyMachine.Name, happyMachine.MACAddress,
                MachineConnectionNetworkStatus.Connected, happyMachine.IPAddress, happyMachine.NeedlesCount, 1,
                happyMachine.MachineModel, false, OutputFileTypeData.Empty);
            happyMachineManager.AddMachine(newMachine);
        }
    }
}
