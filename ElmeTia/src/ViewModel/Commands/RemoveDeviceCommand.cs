/*
 * Holds two commands. RemoveDeviceCommand asks the user to confirm, removes the device through the
 * device manager, blocks until removal finishes and reports true through CommandCompleted.
 * RemoveFromDesignQueueCommand removes the design item of each DesignViewModel in a list from the
 * design queue.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ElmeTia.Model;
using DraneZa;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands
{
    public class RemoveDeviceCommand : CallbackRelayCommand<IDeviceViewModel>
    {
        private readonly IDeviceManager deviceManager;

        public RemoveDeviceCommand(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;

            execute = RemoveDevice;
            canExecute = CanRemoveDevice;
        }

        private bool CanRemoveDevice(IDeviceViewModel device)
        {
            // Removal is disabled while a device search is running.
            return device != null && !deviceManager.IsSearching;
        }

        private void RemoveDevice(IDeviceViewModel device)
        {
            var strDeleteConnectionMsg = ResManager.GetFormattedString(StrKeys.IDS_DELETE_DEVICE_CONFIRM_MSG, device.Name, device.ID);
            var strDeleteConnectionCaption = ResManager.GetFormattedString(StrKeys.IDS_DELETE_CONNECTION_CAPTION, device.Name);
            // The confirmation's default answer is No.
            if (MessageBoxResult.Yes == MessageBox.ShowConfirmation(strDeleteConnectionMsg, strDeleteConnectionCaption, MessageBoxResult.No))
            {
                // The device is looked up again by ID from the manager. Task.Run runs the async
                // removal on the thread pool while Wait blocks the caller until it completes.
                Task.Run(() => deviceManager.RemoveDeviceAsync(deviceManager.GetDevice(device.ID))).Wait();

                // A declined confirmation raises no event, so RunCallbackCommand callers get the
                // default false.
                NotifyCommandCompleted(true);
            }
        }
    }

    public class RemoveFromDesignQueueCommand : RelayCommand<System.Collections.IEnumerable>
    {
        private readonly IDesignQueue designQueue;

        public RemoveFromDesignQueueCommand(IDesignQueue designQueue)
        {
            this.designQueue = designQueue;

            execute = RemoveFromDesignQueue;
            canExecute = CanRemoveFromQueue;
        }

        private bool CanRemoveFromQueue(System.Collections.IEnumerable collection)
        {
            // A null collection gives null > 0, which is false, and an empty one gives 0 > 0. Any
            // item that isn't a DesignViewModel makes Cast throw while counting.
            return collection?.Cast<DesignViewModel>()?.Count() > 0;
        }

        private void RemoveFromDesignQueue(System.Collections.IEnumerable collection)
        {
            // ToList takes a snapshot of the items before any of them are removed from the queue.
            foreach (var designItem in collection?.Cast<DesignViewModel>().ToList())
            {
                designQueue.Remove(designItem.DesignItem);
            }
        }
    }
}
