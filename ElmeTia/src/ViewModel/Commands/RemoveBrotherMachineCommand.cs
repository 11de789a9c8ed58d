/*
 * Removes a Brother machine after the user confirms, reporting through NotifyCommandCompleted
 * whether anything was removed.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Utilities;
using DraneZa;
using System.Windows;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands
{
    public class RemoveBrotherMachineCommand : CallbackRelayCommand<BrotherMachineViewModel>
    {
        private readonly IBrotherMachineManager brotherMachineManager;

        public RemoveBrotherMachineCommand(IBrotherMachineManager brotherMachineManager)
        {
            this.brotherMachineManager = brotherMachineManager;
            execute     = RemoveMachine;
            canExecute  = HasParam;
        }

        private void RemoveMachine(BrotherMachineViewModel brotherMachine)
        {
            string message = ResManager.GetFormattedString(StrKeys.IDS_DELETE_MACHINE_CONFIRM_MSG, brotherMachine.Name);
            string caption = ResManager.GetFormattedString(StrKeys.IDS_DELETE_CONNECTION_CAPTION, brotherMachine.Name);

            // No is the default answer. Only an explicit Yes removes the machine by ID and reports
            // true, and any other answer reports false and changes nothing.
            if (MessageBox.ShowConfirmation(message, caption, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                brotherMachineManager.RemoveMachine(brotherMachine.ID);
                NotifyCommandCompleted(true);
            }
            else
            {
                NotifyCommandCompleted(false);
            }
        }
    }
}
