/*
 * Opens the machine edit window for a machine connection. The view factory builds the view. A
 * failure is logged and shown as an error naming the machine with the innermost exception message,
 * and the method returns. Otherwise the view is registered to be destroyed through the same
 * factory on close and is then shown.
 */
using System;
using ElmeTia.View;
using DraneZa;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    public class EditMachineCommand : RelayCommand<IMachineConnectionViewModel>
    {
        private readonly IViewFactory viewFactory;

        public EditMachineCommand(IViewFactory viewFactory)
        {
            this.viewFactory = viewFactory;

            canExecute = RelayCommandBase<IMachineConnectionViewModel>.HasParam;
            execute = Execute;
        }

        private void Execute(IMachineConnectionViewModel machineVM)
        {
            IMachineEditView machineViewModel;
            try
            {
                machineViewModel = viewFactory.CreateView<IMachineEditView>(machineVM);
            }
            catch (Exception ex)
            {
                Logging.Log.Exception(ex);
                Utilities.MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_FAILED_TO_OPEN_MACHINE_SETUP_WIZARD, machineVM.Name, ex.InnermostException().Message));
                return;
            }

            // The close hook is attached before ShowWindow, so it is in place before the window
            // can be closed.
            machineViewModel.DestroyOnClose(viewFactory);
            machineViewModel.ShowWindow();
        }
    }
}
