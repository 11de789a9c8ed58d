/*
 * Starts the application data folder through the shell, which is what lets a folder path, not an
 * executable, be opened.
 */
using System.Diagnostics;
using ElmeTia.Resources;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class OpenAppdataCommand : RelayCommand
    {
        public OpenAppdataCommand()
            : base(param => Process.Start(new ProcessStartInfo(CommonApp.ApplicationDataFolder) { UseShellExecute = true }))
        {
        }
    }
}
