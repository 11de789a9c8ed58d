/*
 * Closes the Window passed as the parameter, with no CanExecute check.
 */
using System.Windows;

namespace ElmeTia.ViewModel.Commands
{
    public class CloseWindowCommand : RelayCommand<Window>
    {
        public CloseWindowCommand() : base((window) => window.Close())
        {
        }
    }
}
