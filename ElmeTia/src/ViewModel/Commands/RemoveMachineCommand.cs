/*
 * Asks the user to confirm deleting a machine connection. On Yes it removes the machine by ID
 * through the manager that matches the view model's runtime type, Brother or Happy. Completion is
 * true after Yes, even if the type matches neither manager, and false after any other answer.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using DraneZa;
using ElmeTia.Model;
using System.Windows;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    public class RemoveMachineCommand : CallbackRelayCommand<IMachineConnectionViewModel>
    {
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IHappyMachineManager happyMachineManager;

        public RemoveMachineCommand(IBrotherMachineManager brotherMachineManager, IHappyMachineManager happyMachineManager)
        {
            this.brotherMachineManager = brotherMachineManager;
            this.happyMachineManager = happyMachineManager;

            execute = RemoveMachine;
            canExecute = RelayCommandBase<IMachineConnectionViewModel>.HasParam;
        }

        private void RemoveMachine(IMachineConnectionViewModel machineVM)
        {
            // The message and the caption are both formatted with the machine's name.
            string message = ResManager.GetFormattedString(StrKeys.IDS_DELETE_MACHINE_CONFIRM_MSG, machineVM.Name);
            string caption = ResManager.GetFormattedString(StrKeys.IDS_DELETE_CONNECTION_CAPTION, machineVM.Name);

            if (Utilities.MessageBox.ShowConfirmation(message, caption) == MessageBoxResult.Yes)
            {
                // Only these two view model types are routed to a manager; any other type is
                // removed by neither.
                if(machineVM is BrotherMachineViewModel)
                {
                    brotherMachineManager.RemoveMachine(machineVM.ID);
                }
                else if(machineVM is HappyMachineViewModel)
                {
                    happyMachineManager.RemoveMachine(machineVM.ID);
                }

                NotifyCommandCompleted(true);
            }
            else
            {
                NotifyCommandCompleted(false);
            }
        }
    }
}
