/*
 * Opens the machine edit window for the BrotherMachineViewModel given as the command parameter,
 * and is enabled only when a parameter is present. The view is handed the factory through
 * DestroyOnClose before it is shown.
 */
using System;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.View;
using DraneZa;

namespace ElmeTia.ViewModel.Commands
{
    public class EditBrotherMachineCommand : RelayCommand<BrotherMachineViewModel>
    {
        private readonly IViewFactory viewFactory;

        public EditBrotherMachineCommand(IViewFactory viewFactory)
        {
            this.viewFactory = viewFactory;
            canExecute = HasParam;
            execute = Execute;
        }

        private void Execute(BrotherMachineViewModel machineVM)
        {
            IMachineEditView machineEditView;
            try
            {
                machineEditView = viewFactory.CreateView<IMachineEditView>(machineVM);
            }
            catch (Exception ex)
            {
                // When the factory throws, the error is logged and shown with the machine name and
                // the innermost exception's message, and no window opens.
                Log.Exception(ex);
                MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_FAILED_TO_OPEN_MACHINE_SETUP_WIZARD, machineVM.Name, ex.InnermostException().Message));
                return;
            }

            machineEditView.DestroyOnClose(viewFactory);
            machineEditView.ShowWindow();
        }
    }
}
