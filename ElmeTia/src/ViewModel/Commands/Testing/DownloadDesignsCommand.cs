/*
 * Copies a device's whole remote tree under /virtual into a local folder named after the device
 * ID. A wait cursor shows for the whole run. The SFTP manager is made by the factory for each run
 * and destroyed in finally, even when a download throws. The command is enabled only when the
 * device has a network connection.
 */
using ElmeTia.Model;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class DownloadDesignsCommand : RelayCommand<DeviceModel>
    {
        private readonly ISFTPManagerFactory sftpManagerFactory;
        private readonly IWaitCursorFactory waitCursorFactory;

        public DownloadDesignsCommand(ISFTPManagerFactory sftpManagerFactory, IWaitCursorFactory waitCursorFactory)
        {
            this.sftpManagerFactory = sftpManagerFactory;
            this.waitCursorFactory = waitCursorFactory;
            canExecute = DeviceIsOnline;
            execute = DownloadDesigns;
        }

        protected bool DeviceIsOnline(DeviceModel device)
        {
            // Only checks that a connection object exists, not that the device answers.
            return device != null && device.NetworkConnection != null;
        }

        private void DownloadDesigns(DeviceModel device)
        {
            using (waitCursorFactory.CreateWaitCursor())
            {
                // Created inside the wait cursor scope, so the cursor also covers connection
                // setup.
                IPersistentSFTPManager manager = sftpManagerFactory.CreateManager(device);
                try
                {
                    // With USERPROFILE C:\Users\x and device ID 42, files land in C:\Users\x\My
                    // Embroidery\My Machine Files\42.
                    string path = Environment.ExpandEnvironmentVariables(@"%USERPROFILE%\My Embroidery\My Machine Files");
                    string devicePath = Path.Combine(path, device.ID);
                    DownloadRecursive(device, manager, "/virtual", devicePath);
                }
                finally
                {
                    sftpManagerFactory.Destroy(manager);
                }
            }
        }

        /// <summary>
        /// Walks depth first, mirroring each remote directory as a local folder with the same name.
        /// </summary>
        private void DownloadRecursive(DeviceModel device, ISFTPManager sftpManager, string remoteDirectoryPath, string localPath)
        {
            // Runs before listing, so an empty or unlistable remote directory still leaves an
            // empty local folder; an existing folder is kept.
            Directory.CreateDirectory(localPath);
            IList<ISftpFile> files = sftpManager.ListDirectory(device, remoteDirectoryPath);
            if (files == null)
            {
                // A null listing ends only this branch; the caller's loop continues with sibling
                // entries.
                return;
            }

            foreach (ISftpFile sftpFile in files)
            {
                // Skips the self and parent entries, which are directories and would otherwise
                // recurse without end, and the system volume folder.
                if (sftpFile.Name != ".." && sftpFile.Name != "." && sftpFile.Name != "System Volume Information")
                {
                    if (sftpFile.IsDirectory)
                    {
                        DownloadRecursive(device, sftpManager, sftpFile.FullName, Path.Combine(localPath, sftpFile.Name));
                    }
                    else
                    {
                        // File.Create overwrites an existing local file, so a rerun replaces
                        // earlier copies.
                        using (Stream outputStream = File.Create(Path.Combine(localPath, sftpFile.Name))) // stream disposed at end of scope and stream closed if another exception occurs
                        {
                            sftpManager.DownloadFile(device, sftpFile.FullName, outputStream);
                        }
                    }
                }
            }
        }
    }
}
