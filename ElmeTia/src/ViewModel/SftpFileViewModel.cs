/*
 * Presents one SFTP directory entry to the view. Read-only details pass straight through from the
 * ISftpFile, while the selection flag, the rename-editing flag and the pending edited name live
 * here. Delete and MoveTo run the remote call under a wait cursor through PerformSFTPOperation.
 * That method turns any exception into an error message box and a false result instead of letting
 * it propagate.
 */
using System;
using System.IO;
using ElmeTia.Utilities;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace ElmeTia.ViewModel
{
    public class SftpFileViewModel : ObservableObject, ISelectable
    {
        private readonly ISftpFile model;
        private readonly IWaitCursorFactory waitCursorFactory;

        private bool _isSelected;

        private bool _isEditing;

        private string _editedName;

        public string FileType
        { 
            get
            {
                // A file named "log.txt" yields "TXT" followed by a space and the localized file
                // word. A directory yields only the localized folder word.
                return model.IsDirectory ? DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_FOLDER) : Path.GetExtension(model.Name).ToUpper().Replace(".", string.Empty) + " " + DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_FILE);
            }
        }

        public bool IsDirectory => model.IsDirectory;

        public string Name => model.Name;

        public string FullName => model.FullName;

        public DateTime LastWriteTime => model.LastWriteTime;

        /// <summary>
        /// Directories report 0 here rather than the size held in their attributes.
        /// </summary>
        public int Size => model.IsDirectory ? 0 : (int)model.Attributes.Size;

        public SftpFileAttributes Attributes => model.Attributes;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                SetProperty(ref _isEditing, value);
            }
        }

        public string EditedName 
        {
            get
            {
                return _editedName;
            }
            set
            {
                SetProperty(ref _editedName, value);
            } 
        }

        public SftpFileViewModel(ISftpFile model, IWaitCursorFactory waitCursorFactory)
        {
            this.model = model;
            this.waitCursorFactory = waitCursorFactory;
            IsSelected = false;
            // EditedName starts as the current name, so a rename edit begins from the existing
            // text.
            EditedName = Name;
            IsEditing = false;
        }

        public bool Delete()
        {
            // The wait cursor is disposed when the using block ends, which is after the operation
            // and any error box it shows.
            using (waitCursorFactory.CreateWaitCursor())
            {
                return PerformSFTPOperation(() => model.Delete());
            }
        }

        public bool MoveTo(string newFileName)
        {
            using (waitCursorFactory.CreateWaitCursor())
            {
                // On failure, no property change is raised and the wait cursor is released on the
                // way out.
                if (!PerformSFTPOperation(() => model.MoveTo(newFileName)))
                {
                    return false;
                }
            }

            // Raised outside the wait-cursor block and only after a successful move, so bindings
            // re-read the model's path.
            RaisePropertyChangedEvent(nameof(FullName));
            return true;
        }

        /// <summary>
        /// Connection failures and timeouts get their own messages. Any other exception shows its
        /// message inside a generic failure text. Every path reports the outcome as a bool.
        /// </summary>
        private bool PerformSFTPOperation(Action operation)
        {
            try
            {
                operation();
            }
            catch (SshConnectionException)
            {
                MessageBox.ShowError(DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_SFTP_CONNECTION_FAILED));
                return false;
            }
            catch (SshOperationTimeoutException)
            {
                MessageBox.ShowError(DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_SFTP_COMMUNICATION_FAILED));
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(DraneZa.ResManager.GetFormattedString(DraneZa.StrKeys.IDS_SFTP_GENERIC_FAILURE, ex.Message));
                return false;
            }

            return true;
        }
    }
}
