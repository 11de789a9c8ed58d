/*
 * Shows an open-file dialog and reports the chosen path through CommandCompleted, or null if the
 * user cancels. Subclasses override FileFilter to limit file types; null or empty leaves the
 * dialog unfiltered.
 */
using System.Windows.Forms;

namespace ElmeTia.ViewModel.Commands
{
    public class FileBrowseCommand : CallbackRelayCommand<object, string>
    {
        protected virtual string FileFilter => null;

        public FileBrowseCommand()
        {
            execute = BrowseFile;
        }

        private void BrowseFile(object param)
        {
            using (OpenFileDialog openFileDlg = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(FileFilter))
                    openFileDlg.Filter = FileFilter;

                NotifyCommandCompleted(openFileDlg.ShowDialog() == DialogResult.Cancel ? null : openFileDlg.FileName);
            }
        }
    }
}
