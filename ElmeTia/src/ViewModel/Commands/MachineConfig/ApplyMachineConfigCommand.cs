/*
 * Applies edited settings to an already configured Brother or Happy machine. The command takes an
 * EditMachineValues snapshot of the form and is enabled only when some compared setting differs
 * from the machine's view model. Executing fetches the stored machine by ID from the manager
 * matching the view model type, builds an updated machine with With and passes it to that
 * manager's AddMachine. It then logs the view model's properties and reports success through
 * NotifyCommandCompleted.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using System;

namespace ElmeTia.ViewModel.Commands.MachineConfig
{
    /// <summary>
    /// Parameterised by the edit snapshot, so both delegates receive the proposed values together
    /// with the machine view model.
    /// </summary>
    public class ApplyMachineConfigCommand : CallbackRelayCommand<EditMachineValues>
    {
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IHappyMachineManager happyMachineManager;

        public ApplyMachineConfigCommand(IBrotherMachineManager brotherMachineManager, IHappyMachineManager happyMachineManager)
        {
            this.brotherMachineManager = brotherMachineManager;
            this.happyMachineManager = happyMachineManager;
            // Wires the relay command's delegates to this class's methods.
            execute = Execute;
            canExecute = CanExecute;
        }

        /// <summary>
        /// True when at least one of the six compared settings differs, so unchanged values leave
        /// the command disabled; name and firmware are not compared.
        /// </summary>
        private bool CanExecute(EditMachineValues values)
        {
            if (values == null)
            {
                return false;
            }

            // values.MachineVM is dereferenced without a check, so the snapshot must carry a
            // machine view model.
            IMachineConnectionViewModel connection = values.MachineVM;
            // The output file type is compared with Equals, so its own equality decides; the
            // strings, bool and counts use ==, which for strings compares content.
            return !(connection.OutputFileType.Equals(values.OutputFileTypeVM.Model) &&
                     connection.MachineModel == values.MachineModel &&
                     connection.MachineBrand == values.MachineBrand &&
                     connection.RotateDesign == values.RotateDesign &&
                     connection.HeadsCount == values.HeadsCount &&
                     connection.NeedlesCount == values.NeedlesCount);
        }

        /// <summary>
        /// Dispatches on the runtime type of MachineVM. A view model of neither type updates
        /// nothing but still reaches the log and the completion call.
        /// </summary>
        public void Execute(EditMachineValues values)
        {
            // Update the machine in the machine manager
            if (values.MachineVM is BrotherMachineViewModel)
            {
                // The stored machine is found by the view model's ID; the form's values override
                // its settings in the machine built by With.
                BrotherMachine brotherMachine = brotherMachineManager.GetMachine(values.MachineVM.ID);
                if (brotherMachine != null)
                {
                    var updatedMachine = brotherMachine.With(values.MachineModel, values.MachineBrand,
	                    values.RotateDesign, values.HeadsCount, values.NeedlesCount,
	                    values.OutputFileTypeVM.Model.Clone());
                    brotherMachineManager.AddMachine(updatedMachine);
                }
                else
                {
                    // A missing machine throws before anything is logged or completion is
                    // reported.
                    throw new InvalidOperationException($"Cannot edit a machine that's not found in the machine manager (ID {values.MachineVM.ID})");
                }
            }
            else if (values.MachineVM is HappyMachineViewModel)
            {
	            // Same lookup and rebuild as the Brother branch, against the Happy manager.
	            var happyMachine = happyMachineManager.GetMachine(values.MachineVM.ID);
	            if (happyMachine != null)
	            {
		            var updatedMachine = happyMachine.With(values.MachineModel, values.MachineBrand,
			            values.RotateDesign, values.HeadsCount, values.NeedlesCount,
			            values.OutputFileTypeVM.Model.Clone());
		            happyMachineManager.AddMachine(updatedMachine);
	            }
	            else
	            {
		            throw new InvalidOperationException($"Cannot edit a machine that's not found in the machine manager (ID {values.MachineVM.ID})");
	            }
            }

            // These values are read from the view model, not from the snapshot.
            Log.Info($"Applied config for machine (ID {values.MachineVM.ID}):\n" +
                    $"Name: {values.MachineVM.Name}\n" +
                    $"Output file type: {values.MachineVM.OutputFileType.Description}\n" +
                    $"Rotate design: {values.MachineVM.RotateDesign}\n" +
                    $"Machine Model: {values.MachineVM.MachineModel}\n" +
                    $"Machine Brand: {values.MachineVM.MachineBrand}\n" +
                    $"Machine Heads Count: {values.MachineVM.HeadsCount}\n" +
                    $"Machine Needles Count: {values.MachineVM.NeedlesCount}\n" +
                    $"Firmware version: {values.MachineVM.FirmwareVersion}\n");

            NotifyCommandCompleted(true);
        }
    }

    /// <summary>
    /// Immutable snapshot of the edit form passed as the command parameter: MachineVM identifies
    /// the machine and the other properties are the proposed settings.
    /// </summary>
    public class EditMachineValues
    {
        public IMachineConnectionViewModel MachineVM { get; }
        public OutputFileTypeViewModel OutputFileTypeVM { get; }
        public string MachineModel { get; }
        public string MachineBrand { get; }
        public bool RotateDesign { get; }
        public int HeadsCount { get; }
        public int NeedlesCount { get; }

        public EditMachineValues(IMachineConnectionViewModel machineVM, OutputFileTypeViewModel outputFileTypeVM,
	        string machineModel, string machineBrand, bool rotateDesign, int headsCount, int needlesCount)
        {
            MachineVM = machineVM;
            OutputFileTypeVM = outputFileTypeVM;
            MachineModel = machineModel;
            MachineBrand = machineBrand;
            RotateDesign = rotateDesign;
            HeadsCount = headsCount;
            NeedlesCount = needlesCount;
        }
    }
}
