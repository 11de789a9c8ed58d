/*
 * Turns a discovered Brother machine into a BrotherMachine marked Connected and adds it to the
 * machine manager.
 */
using ElmeTia.Model;
using ElmeTia.Model.Brother;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class ConfigureBrotherMachineCommand : RelayCommand<DiscoveredBrotherMachine>
    {
        private readonly IBrotherMachineManager brotherMachineManager;

        public ConfigureBrotherMachineCommand(IBrotherMachineManager brotherMachineManager)
        {
            this.brotherMachineManager = brotherMachineManager;
            execute = Configure;
            canExecute = HasParam;
        }

        private void Configure(DiscoveredBrotherMachine brotherMachine)
        {
            // Name, addresses, needle count, brand, firmware and memory figures come from the
            // discovery result. The remaining arguments are fixed literals, and the output file
            // type starts as OutputFileTypeData.Empty.
            BrotherMachine newMachine = new BrotherMachine(brotherMachine.Name, brotherMachine.MACAddress,
                brotherMachine.IPAddress, MachineConnectionNetworkStatus.Connected, brotherMachine.NeedlesCount, 10,
                "Sister Model", brotherMachine.MachineBrand, true,
                brotherMachine.FirmwareVersion, brotherMachine.MemorySize, brotherMachine.MemoryAvailable, brotherMachine.MaxUploadSize,
                OutputFileTypeData.Empty);
            brotherMachineManager.AddMachine(newMachine);
        }
    }
}
