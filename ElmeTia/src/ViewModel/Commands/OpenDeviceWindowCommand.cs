/*
 * Opens a window of view type T for a device after making that device the shared selection. By
 * default it is enabled only when the device has a network connection, and subclasses may override
 * CanExecute. If creating the view throws, the error is logged and its innermost message is shown
 * instead of opening the window.
 */
using System;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.View;

namespace ElmeTia.ViewModel.Commands
{
    public class OpenDeviceWindowCommand<T> : RelayCommand<IDeviceViewModel> where T : IView
    {
        private readonly IViewFactory viewFactory;
        protected readonly IDeviceSelectionHandler selector;

        public OpenDeviceWindowCommand(IDeviceSelectionHandler selector, IViewFactory viewFactory)
        {
            this.selector = selector;
            this.viewFactory = viewFactory;

            canExecute = CanExecute;
            execute = OpenWindow;
        }

        /// <summary>
        /// A null device counts as offline, so a missing parameter disables the command.
        /// </summary>
        protected bool DeviceIsOnline(IDeviceViewModel device)
        {
            return device != null && device.NetworkConnection != null;
        }

        protected virtual void SetDeviceSelection(IDeviceViewModel device)
        {
            selector.SelectedDevice = device;
        }

        protected virtual bool CanExecute(IDeviceViewModel device)
        {
            return DeviceIsOnline(device);
        }

        private void OpenWindow(IDeviceViewModel device)
        {
            selector.SelectedDevice = device;

            T view;
            try
            {
                view = viewFactory.CreateView<T>();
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
