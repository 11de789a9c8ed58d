/*
 * Moves a device view into a directory entry under a wait cursor. The directory listing is
 * refreshed only when the device reports that the change succeeded.
 */
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
    public class ChangeDeviceDirectoryCommand : RelayCommand<DeviceSftpFileValues>
    {
        private readonly IWaitCursorFactory waitCursorFactory;

        public ChangeDeviceDirectoryCommand(IWaitCursorFactory waitCursorFactory)
        {
            this.waitCursorFactory = waitCursorFactory;
            canExecute = CanCDInto;
            execute = ChangeDirectory;
        }

        private bool CanCDInto(DeviceSftpFileValues values)
        {
            // A file still in rename mode can't be navigated into, and neither can a plain file or
            // a null entry.
            return values != null && values.File != null && values.File.IsDirectory && !values.File.IsEditing;
        }

        private void ChangeDirectory(DeviceSftpFileValues values)
        {
            // The using block disposes the wait cursor even if a device call throws.
            using (waitCursorFactory.CreateWaitCursor())
            {
                if ( values.Device.ChangeDirectory(values.File.FullName) )
                {
                    values.Device.UpdateDirectoryList();
                }
            }
        }
    }
}
