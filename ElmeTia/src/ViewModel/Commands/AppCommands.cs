using System.Windows.Input;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Collection of app-wide commands.
    /// </summary>
    public static class AppCommands
    {
        /// <summary>
        /// Close the dialog window/form.
        /// </summary>
        public static ICommand CloseWindowCommand = new CloseWindowCommand();
    }
}
