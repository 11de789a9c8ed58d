/*
 * Selects all text in the TextBox parameter; the command is disabled when no TextBox is given.
 */
using System.Windows.Controls;

namespace ElmeTia.ViewModel.Commands
{
    public class SelectTextBoxContentsCommand : RelayCommand<TextBox>
    {
        public SelectTextBoxContentsCommand() : base((textBox) => textBox.SelectAll(), HasParam)
        {
        }
    }
}
