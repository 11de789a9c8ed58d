/*
 * Uploads a local file to a device over SFTP while a modal progress view shows the percentage
 * done. The upload runs inside the view's work callback, which sets a local success flag. That
 * flag is read after ShowWindow returns and reported through CommandCompleted.
 * DeviceUploadFileValues carries the device and the local path.
 */
using System.IO;
using ElmeTia.Model;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using ElmeTia.View;
using DraneZa;

namespace ElmeTia.ViewModel.Commands
{
    public class DeviceUploadFileCommand : CallbackRelayCommand<DeviceUploadFileValues>
    {
        private readonly ISFTPManager sftpManager;
        private readonly IViewFactory viewFactory;

        public DeviceUploadFileCommand(ISFTPManager sftpManager, IViewFactory viewFactory)
        {
            this.sftpManager = sftpManager;
            this.viewFactory = viewFactory;
            execute = UploadFile;
            canExecute = CanExecute;
        }

        private bool CanExecute(DeviceUploadFileValues values)
        {
            // The command is enabled only when the local file exists and the device has a network
            // connection.
            return File.Exists(values.LocalPath) && values.Device.NetworkConnection != null;
        }

        private void UploadFile(DeviceUploadFileValues values)
        {
            // The size is read once, up front, so that each progress callback can turn bytes sent
            // into a percentage.
            long fileBytes = new FileInfo(values.LocalPath).Length;
            bool uploadSuccess = false;

            var modalProgressBox = viewFactory.CreateModalProgressView(
                ResManager.GetString(StrKeys.IDS_UPLOADING_DEVICE_DESCRIPTION),
                ResManager.GetString(StrKeys.IDS_UPLOADING),
                (sender, e) =>
                {
                    var worker = sender as AbortableBackgroundWorker;
                    // FileShare.ReadWrite lets the file be read even while another process has it
                    // open for writing.
                    using (var fileStream = new FileStream(values.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The file is sent under its bare file name, without the local folder
                        // path.
                        uploadSuccess = sftpManager.UploadFile(values.Device, fileStream, Path.GetFileName(values.LocalPath), (bytesUploaded) =>
                        {
                            // Example: 512 of 2048 bytes gives 512*100/2048 = 25. Multiplying
                            // before the integer divide keeps small fractions from truncating to
                            // zero.
                            int progress = (int)(bytesUploaded * 100 / (ulong)fileBytes);
                            worker.ReportProgress(progress);
                        }, forceOverwrite: true);
                    }
                },
                true,
                false);

            LifetimeManagement.DestroyOnClose(modalProgressBox, viewFactory);
            modalProgressBox.ShowWindow();

            NotifyCommandCompleted(uploadSuccess);
        }
    }

    /// <summary>
    /// An immutable pair of target device and local file path, passed as the command parameter.
    /// </summary>
    public class DeviceUploadFileValues
    {
        public DeviceModel Device { get; }
        public string LocalPath { get; }

        public DeviceUploadFileValues(DeviceModel device, string localPath)
        {
            Device = device;
            LocalPath = localPath;
        }
    }
}
