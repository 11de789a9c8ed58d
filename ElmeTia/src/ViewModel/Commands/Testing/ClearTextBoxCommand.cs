/*
 * Clears the TextBox passed as the command parameter, enabled only when one is given.
 */
using System.Windows.Controls;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class ClearTextBoxCommand : RelayCommand<TextBox>
    {
        public ClearTextBoxCommand()
            : base
            (
                textBox => textBox.Clear(),
                textBox => textBox != null)
        {
        }
    }
}
