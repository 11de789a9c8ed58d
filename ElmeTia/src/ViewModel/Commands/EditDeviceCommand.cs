/*
 * Opens the device edit view for a device. The device is first made the shared selection, then the
 * view is created through the view factory, registered with DestroyOnClose and shown. If creating
 * the view throws, the error is logged and the view is not opened. The user instead sees a message
 * with the device ID and the innermost exception message.
 */
using System;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.View;
using DraneZa;

namespace ElmeTia.ViewModel.Commands
{
    public class EditDeviceCommand : RelayCommand<IDeviceViewModel>
    {
        private readonly IViewFactory viewFactory;
        private readonly IDeviceSelectionHandler selector;

        public EditDeviceCommand(IDeviceSelectionHandler selector, IViewFactory viewFactory)
        {
            this.selector = selector;
            this.viewFactory = viewFactory;

            canExecute = HasParam;
            execute = OpenEditConfigurationWizard;
        }

        private void OpenEditConfigurationWizard(IDeviceViewModel device)
        {
            selector.SelectedDevice = device;

            IDeviceEditView view;
            try
            {
                view = viewFactory.CreateView<IDeviceEditView>();
            }
            catch (Exception e)
            {
                Log.Exception(e);
                MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_FAILED_TO_OPEN_DEVICE_SETUP_WIZARD, device.ID, e.InnermostException().Message));

                return;
            }

            LifetimeManagement.DestroyOnClose(view, viewFactory);
            view.ShowWindow();
        }
    }
}
