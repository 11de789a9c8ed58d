/*
 * Applies edited settings to a stored Brother machine. The command is enabled only when the edited
 * values differ from the view model. Executing it rebuilds the machine with the new values, stores
 * it and reports completion.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Utilities;
using System;

namespace ElmeTia.ViewModel.Commands.MachineConfig
{
    public class EditMachineCommand : CallbackRelayCommand<EditMachineValues>
    {
        private readonly IBrotherMachineManager brotherMachineManager;

        public EditMachineCommand(IBrotherMachineManager brotherMachineManager)
        {
            this.brotherMachineManager = brotherMachineManager;
            execute     = Execute;
            canExecute  = CanExecute;
        }

        /// <summary>
        /// Enabled only when at least one of six settings differs, so an unchanged form leaves the
        /// command disabled. The output file type is compared with Equals on its model, and the
        /// other five with !=.
        /// </summary>
        private bool CanExecute(EditMachineValues values) 
        {
            if (values == null)
                return false;

            var machineVM = values.MachineVM;

            return  !machineVM.OutputFileType.Equals(values.OutputFileTypeVM.Model)  ||
                     machineVM.MachineModel                                         != values.MachineModel    || 
                     machineVM.MachineBrand                                         != values.MachineBrand    ||
                     machineVM.RotateDesign                                         != values.RotateDesign    || 
                     machineVM.HeadsCount                                           != values.HeadsCount      || 
                     machineVM.NeedlesCount                                         != values.NeedlesCount;
        }

        public void Execute(EditMachineValues values)
        {
            // The machine is looked up by the view model's ID. If it is no longer stored, Execute
            // throws rather than adding it anew.
            var oldMachine = brotherMachineManager.GetMachine(values.MachineVM.ID);
            
            if (oldMachine != null)
            {
                // With builds the updated machine from the stored one and the six edited values,
                // and the result is passed to AddMachine and then logged.
                var machine = oldMachine.With(values.MachineModel, values.MachineBrand, values.RotateDesign,
                                              values.HeadsCount,   values.NeedlesCount, values.OutputFileTypeVM.Model.Clone());

                brotherMachineManager.AddMachine(machine);

                Logging.Log.Info($"Applied config for machine (ID {machine.ID}):\nName: {machine.Name}\nOutput file " +
                                 $"type: {machine.OutputFileType.Description}\n" +
                                 $"Rotate design: {machine.RotateDesign}\n" +
                                 $"Machine Model: {machine.MachineModel}\n" +
                                 $"Machine Brand: {machine.MachineBrand}\n" +
                                 $"Machine Heads Count: {machine.HeadsCount}\n" +
                                 $"Machine Needles Count: {machine.NeedlesCount}\n" +
                                 $"Firmware version: {machine.FirmwareVersion}\n");

                // Completion is reported only on success, and the throwing branch reports nothing.
                NotifyCommandCompleted(true);
            }
            else
            {
                throw new InvalidOperationException($"Cannot edit a machine that's not found in the machine manager (ID {values.MachineVM.ID})");
            }
        }
    }
}
