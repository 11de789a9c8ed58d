/*
 * Confirms removal of the device that was selected when this view model was constructed, and
 * reports success through DeviceRemoved. The remove command is made by the relay command manager
 * for this owner. Its completion handler raises the event only on a true result. Dispose detaches
 * the handler and releases the owner's commands.
 */
using ElmeTia.ViewModel.Commands;
using System;

namespace ElmeTia.ViewModel
{
    public sealed class DeleteDeviceViewModel : ObservableObject, IDeleteDeviceViewModel
    {
        private readonly IRelayCommandManager relayCommandManager;

        public event EventHandler DeviceRemoved;

        public IDeviceViewModel DeviceVM { get; }

        public ICallbackRelayCommand<IDeviceViewModel, bool> RemoveDeviceCommand { get; }

        public DeleteDeviceViewModel(IDeviceSelectionHandler deviceSelectionHandler, IRelayCommandManager relayCommandManager)
        {
            // Taken once, so later selection changes do not update DeviceVM.
            DeviceVM = deviceSelectionHandler.SelectedDevice;
            this.relayCommandManager = relayCommandManager;

            RemoveDeviceCommand = relayCommandManager.MakeCommand<RemoveDeviceCommand>(this);
            RemoveDeviceCommand.CommandCompleted += RemoveCompleted;
        }

        public void Dispose()
        {
            RemoveDeviceCommand.CommandCompleted -= RemoveCompleted;
            relayCommandManager.ReleaseCommands(this);
        }

        private void RemoveCompleted(object sender, CommandCompletedEventArgs<bool> e)
        {
            if (e.ReturnValue)
            {
                DeviceRemoved?.Invoke(this, new EventArgs());
            }
        }
    }
}
