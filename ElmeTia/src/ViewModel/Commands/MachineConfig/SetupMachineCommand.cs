/*
 * Turns a discovered machine into a stored one. Depending on the discovered view model's type, it
 * builds a BrotherMachine or a HappyMachine marked Connected, filled from the view model's chosen
 * settings and the device data in its Model. The machine goes to the matching manager, and
 * completion is reported afterwards. The command is enabled for any non-null parameter.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using ElmeTia.ViewModel;
using System;

namespace ElmeTia.ViewModel.Commands.MachineConfig
{
    public sealed class SetupMachineCommand : CallbackRelayCommand<IDiscoveredMachineViewModel>
    {
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IHappyMachineManager happyMachineManager;

        public SetupMachineCommand(IBrotherMachineManager brotherMachineManager, IHappyMachineManager happyMachineManager)
        {
            execute = Execute;
            canExecute = CanExecute;
            this.brotherMachineManager = brotherMachineManager;
            this.happyMachineManager = happyMachineManager;
        }

        private void Execute(IDiscoveredMachineViewModel discoveredMachineVM)
        {
            // The pattern variables give typed access to each view model's Model and settings.
            if (discoveredMachineVM is DiscoveredBrotherMachineViewModel bvm)
            {
                // Brother machines also take brand, firmware and memory figures from the
                // discovered data.
                var bMachine = new BrotherMachine(bvm.MachineName,
                    bvm.Model.MACAddress, bvm.Model.IPAddress,
                    Model.MachineConnectionNetworkStatus.Connected,
                    bvm.NeedlesCount, bvm.HeadsCount,
                    bvm.MachineModel, bvm.MachineBrand, bvm.RotateDesign,
                    bvm.Model.FirmwareVersion,
                    bvm.Model.MemorySize, bvm.Model.MemoryAvailable, bvm.Model.MaxUploadSize, bvm.OutputFileTypeVM.Model);

                brotherMachineManager.AddMachine(bMachine);
            }
            else if (discoveredMachineVM is DiscoveredHappyMachineViewModel hvm)
            {
                // Happy machines get no brand, firmware or memory values, and a fixed 1 in place
                // of the discovered HeadsCount.
                var hMachine = new HappyMachine(hvm.MachineName,
	                hvm.Model.MACAddress,
	                Model.MachineConnectionNetworkStatus.Connected,
	                hvm.Model.IPAddress,
	                hvm.NeedlesCount, 1,
	                hvm.MachineModel, hvm.RotateDesign, hvm.OutputFileTypeVM.Model);

                happyMachineManager.AddMachine(hMachine);
            }
            else
            {
                // Unknown discovered types throw, so completion is reported only after a machine
                // was added.
                throw new InvalidOperationException(
                    "Invalid machine type to configure.");
            }

            NotifyCommandCompleted(true);
        }

        /// <summary>
        /// Only checks for null; the machine type is checked when the command executes.
        /// </summary>
        private Boolean CanExecute(IDiscoveredMachineViewModel discoveredMachineViewModel)
        {
            return discoveredMachineViewModel != null;
        }
    }
}
