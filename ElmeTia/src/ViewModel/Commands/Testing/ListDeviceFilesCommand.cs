/*
 * Lists the root directory of a device over SFTP and writes the names to the debug log, one per
 * line after a Files: header. A null listing shows an error message box instead.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using Renci.SshNet.Sftp;
using System.Collections.Generic;
using System.Text;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class ListDeviceFilesCommand : RelayCommand<DeviceModel>
    {
        private readonly ISFTPManager sftpManager;

        public ListDeviceFilesCommand(ISFTPManager sftpManager)
        {
            this.sftpManager = sftpManager;
            canExecute = HasParam;
            execute = ListDeviceFiles;
        }

        private void ListDeviceFiles(DeviceModel device)
        {
            // Null is taken as failure; an empty list is a successful listing.
            List<ISftpFile> files = sftpManager.ListRootDirectory(device);
            if (files != null)
            {
                // An empty listing logs the header alone.
                StringBuilder filenames = new StringBuilder("Files:\n");
                foreach (ISftpFile file in files)
                {
                    filenames.Append(file.Name + "\n");
                }
                Log.Debug(filenames.ToString());
            }
            else
            {
                MessageBox.ShowError("SFTP: Failed to list directory");
            }
        }
    }
}
