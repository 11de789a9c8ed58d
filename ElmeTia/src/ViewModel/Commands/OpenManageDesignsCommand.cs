/*
 * Opens the manage-designs view for a machine connection that is a device, first making it the
 * shared selection. A null connection, or one that isn't an IDeviceViewModel, disables the
 * command. If creating the view throws, the error is logged and shown to the user, and no view
 * opens.
 */
using System;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.View;

namespace ElmeTia.ViewModel.Commands
{
    public class OpenManageDesignsCommand : RelayCommand<IMachineConnectionViewModel>
    {
        private readonly IViewFactory viewFactory;
        private readonly IDeviceSelectionHandler selector;

        public OpenManageDesignsCommand(IDeviceSelectionHandler selector, IViewFactory viewFactory)
        {
            this.selector = selector;
            this.viewFactory = viewFactory;

            canExecute = CanManageDesigns;
            execute = OpenManageDesigns;
        }

        private bool CanManageDesigns(IMachineConnectionViewModel connection)
        {
            return connection != null && connection is IDeviceViewModel;
        }

        private void OpenManageDesigns(IMachineConnectionViewModel connection)
        {
            // The as-cast checks the type again, so Execute called with a non-device parameter
            // does nothing instead of throwing.
            var device = connection as IDeviceViewModel;

            if (device != null)
            {
                selector.SelectedDevice = device;

                IManageDeviceDesignsView view;
                try
                {
                    view = viewFactory.CreateView<IManageDeviceDesignsView>();
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                    MessageBox.ShowError(e.InnermostException().Message);

                    return;
                }

                LifetimeManagement.DestroyOnClose(view, viewFactory);
                view.ShowWindow();
            }
        }
    }
}
