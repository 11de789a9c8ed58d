/*
 * When run with the main window, restores the placement that CloseMainWindowCommand stored in the
 * application settings.
 */
using System.Windows;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands
{
    public class InitMainWindowCommand : RelayCommand<Window>
    {
        private readonly IApplicationSettingsProvider appSettings;

        public InitMainWindowCommand(IApplicationSettingsProvider appSettings)
        {
            this.appSettings = appSettings;
            execute = InitMainWindow;
        }

        private void InitMainWindow(Window window)
        {
            WindowPlacement.SetPlacement(window, appSettings.WindowPlacement);
        }
    }
}
