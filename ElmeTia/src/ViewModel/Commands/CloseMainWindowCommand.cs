/*
 * When run with the main window, stores the window's current placement in the application settings
 * without closing it. InitMainWindowCommand restores the stored placement.
 */
using System.Windows;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands
{
    public class CloseMainWindowCommand : RelayCommand<Window>
    {
        private readonly IApplicationSettingsProvider appSettings;

        public CloseMainWindowCommand(IApplicationSettingsProvider appSettings)
        {
            this.appSettings = appSettings;
            execute = CloseWindow;
        }

        private void CloseWindow(Window window)
        {
            appSettings.WindowPlacement = WindowPlacement.GetPlacement(window);
        }
    }
}
