/*
 * Removes a Happy machine after the user confirms, reporting through NotifyCommandCompleted
 * whether anything was removed.
 */
using ElmeTia.Model.Happy;
using ElmeTia.Utilities;
using DraneZa;
using System.Windows;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands
{
    public class RemoveHappyMachineCommand : CallbackRelayCommand<HappyMachineViewModel>
    {
        private readonly IHappyMachineManager happyMachineManager;

        public RemoveHappyMachineCommand(IHappyMachineManager happyMachineManager)
        {
            this.happyMachineManager = happyMachineManager;
            execute = RemoveMachine;
            canExecute = HasParam;
        }

        private void RemoveMachine(HappyMachineViewModel happyMachine)
        {
            string message = ResManager.GetFormattedString(StrKeys.IDS_DELETE_MACHINE_CONFIRM_MSG, happyMachine.Name);
            string caption = ResManager.GetFormattedString(StrKeys.IDS_DELETE_CONNECTION_CAPTION, happyMachine.Name);

            // No is the default answer. Only an explicit Yes removes the machine by ID and reports
            // true, and any other answer reports false and leaves the manager unchanged.
            if (MessageBox.ShowConfirmation(message, caption, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                happyMachineManager.RemoveMachine(happyMachine.ID);
                NotifyCommandCompleted(true);
            }
            else
            {
                NotifyCommandCompleted(false);
            }
        }
    }
}
