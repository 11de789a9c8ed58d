/*
 * Ends renaming of a device file entry and discards the typed name by resetting EditedName to
 * Name. The command needs a non-null file.
 */
namespace ElmeTia.ViewModel.Commands.ManageDevices
{
    public class CancelDeviceFileEditCommand : RelayCommand<SftpFileViewModel>
    {
        public CancelDeviceFileEditCommand()
        {
            canExecute = HasParam;
            execute = CancelEdit;
        }

        private void CancelEdit(SftpFileViewModel file)
        {
            file.IsEditing = false;
            file.EditedName = file.Name;
        }
    }
}
