/*
 * Creates a uniquely named folder on a device and adds it to the device's file list as the one
 * selected entry. It then runs EditDeviceFileNameCommand on the device. The device calls run under
 * a wait cursor.
 */
using System.Linq;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
    public class CreateNewFolderOnDeviceCommand : RelayCommand<ManageDesignsDeviceViewModel>
    {
        private readonly IRelayCommandManager relayCommandManager;
        private readonly IWaitCursorFactory waitCursorFactory;

        public CreateNewFolderOnDeviceCommand(IRelayCommandManager relayCommandManager, IWaitCursorFactory waitCursorFactory)
        {
            this.relayCommandManager = relayCommandManager;
            this.waitCursorFactory = waitCursorFactory;
            execute = CreateNewFolder;
            canExecute = HasParam;
        }

        private void CreateNewFolder(ManageDesignsDeviceViewModel device)
        {
            // Every entry is cleared first, so the new folder ends up as the only selected entry
            // when the rename command runs.
            foreach (var file in device.FileCollection)
            {
                file.IsSelected = false;
            }

            var folderName = "New Folder";
            var count = 0;
            // Example: with "New Folder" and "New Folder (1)" present, count goes to 1 and then 2,
            // giving "New Folder (2)".
            while (device.FileCollection.Any(fileVM => fileVM.Name == folderName))
            {
                folderName = $"New Folder ({++count})";
            }

            using (waitCursorFactory.CreateWaitCursor())
            {
                if ( !device.CreateFolder(folderName) )
                {
                    return;
                }

                // If the create fails, the method returns early. If the new folder can't be found
                // afterwards, nothing is added and no rename starts.
                var folder = device.GetFile(folderName);

                if (folder != null)
                {
                    var folderFile = new SftpFileViewModel(folder, waitCursorFactory) { IsSelected = true };
                    device.FileCollection.Add(folderFile);
                    relayCommandManager.RunCommand<EditDeviceFileNameCommand, ManageDesignsDeviceViewModel>(device);
                }
            }
        }
    }
}
