using ElmeTia.Model;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using Renci.SshNet.Sftp;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Browses one device's file system over SFTP. sftpManager stays null until InitConnection, so
    /// every member that uses it needs InitConnection to have run first.
    /// </summary>
    public sealed class ManageDesignsDeviceViewModel : ObservableObject, IManageDesignsDeviceViewModel
    {
        private readonly DeviceModel device;
        private readonly ISFTPManagerFactory sftpManagerFactory;
        private readonly IWaitCursorFactory waitCursorFactory;
        private IPersistentSFTPManager sftpManager;

        #region Properties

        public ObservableCollection<SftpFileViewModel> FileCollection { get; }

        public IEnumerable<SftpFileViewModel> SelectedFiles
        {
            get { return FileCollection.Where(file => file.IsSelected); }
        }

        public string Name
        {
            get { return device.Name; }
        }

        public string ID
        {
            get { return device.ID; }
        }

        public string WorkingDirectory
        {
            get { return sftpManager.WorkingDirectory; }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Does not connect. The owner calls InitConnection.
        /// </summary>
        public ManageDesignsDeviceViewModel(DeviceModel model, ISFTPManagerFactory sftpManagerFactory, IWaitCursorFactory waitCursorFactory)
        {
            this.sftpManagerFactory = sftpManagerFactory;
            this.waitCursorFactory = waitCursorFactory;

            this.device = model;
            sftpManager = null;
            FileCollection = new ObservableCollection<SftpFileViewModel>();
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // This viewmodel instances 'owns' the SFTP manager. We must destroy it when we're done with it.
            if (sftpManager != null)
                sftpManagerFactory.Destroy(sftpManager);
        }

        /// <summary>
        /// Rebuilds the list from the current working directory. Selections are carried over by
        /// full path because every entry gets a new view model.
        /// </summary>
        public void UpdateDirectoryList()
        {
            // Remember which previously selected files are still present.
            List<string> previouslySelectedFiles = FileCollection.Where(vm => vm.IsSelected).Select(vm => vm.FullName).ToList();

            // Clear the items and add from the new list.
            FileCollection.Clear();
            List<ISftpFile> list = null;

            // display wait cursor when waiting for fileListGetter
            using (waitCursorFactory.CreateWaitCursor())
            {
                list = sftpManager.ListCurrentDirectory(device);

                // The collection was already cleared, so when the listing returns null the view is
                // left empty and the old selections are dropped.
                if (list == null)
                {
                    // connection has expired, end method call
                    return;
                }
            }

            // Sort current and parent directories to the top
            list.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));

            // OrderBy is stable and false sorts before true, so directories come first and each
            // group keeps the name order from the sort above.
            list = list.OrderBy((file) => !file.IsDirectory).ToList();

            foreach (ISftpFile file in list)
            {
                // "." and the volume information folder are hidden. Any other entry, including
                // "..", is listed.
                if (file.Name != "." && file.Name != "System Volume Information")
                    FileCollection.Add(new SftpFileViewModel(file, waitCursorFactory));
            }

            // Preserve previous selections.
            foreach (string fileName in previouslySelectedFiles)
            {
                SftpFileViewModel vm = FileCollection.FirstOrDefault(fvm => fvm.FullName == fileName);
                if (vm != null)
                    vm.IsSelected = true;
            }
        }

        /// <summary>
        /// Connects to the device (if not already connected) and updates its directory list
        /// </summary>
        public void InitConnection()
        {
            // Connect only once. Later calls just refresh the listing on the existing manager.
            if (sftpManager == null)
            {
                // display wait cursor while connecting.
                using (waitCursorFactory.CreateWaitCursor())
                {
                    sftpManager = sftpManagerFactory.CreateManager(device);
                }
            }
            UpdateDirectoryList();
        }

        /// <summary>
        /// Deletes the directory at the specified path.
        /// </summary>
        /// <param name="path">The directory to delete.</param>
        public void DeleteDirectory(string path)
        {
            sftpManager.DeleteDirectory(device, path);
        }

        /// <summary>
        /// Creates a directory with the specified name
        /// </summary>
        /// <param name="folderPath">Name of directory to create</param>
        /// <returns>True if directory creation succeeded, false otherwise</returns>
        public bool CreateFolder(string folderPath)
        {
            return sftpManager.CreateDirectory(device, folderPath);
        }

        /// <summary>
        /// Returns a object that encapsulates a SFTP server side file or directory.
        /// </summary>
        /// <param name="path"> The path of the file or directory to retrieve </param>
        public ISftpFile GetFile(string path)
        {
            return sftpManager.GetFile(device, path);
        }

        /// <summary>
        /// Changes the server side working directory.
        /// </summary>
        /// <param name="path"> The path to change the working directory to </param>
        /// <returns> True if the change succeeds false if there is an error </returns>
        public bool ChangeDirectory(string path)
        {
            return sftpManager.ChangeDirectory(device, path);
        }
        #endregion
    }
}
