/*
 * Deletes the files at the root of a device's storage through the SFTP manager. Success is logged;
 * when the manager reports failure this command does nothing more.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.SFTP;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class ClearDeviceStorageCommand : RelayCommand<DeviceModel>
    {
        private readonly ISFTPManager sftpManager;

        public ClearDeviceStorageCommand(ISFTPManager sftpManager)
        {
            this.sftpManager = sftpManager;
            canExecute = HasParam;
            execute = ClearDeviceStorage;
        }

        private void ClearDeviceStorage(DeviceModel device)
        {
            // The manager's boolean result is the only failure signal used here.
            if (sftpManager.DeleteRootFiles(device))
            {
                Log.Info("Deleted all designs on device.");
            }
        }
    }
}
