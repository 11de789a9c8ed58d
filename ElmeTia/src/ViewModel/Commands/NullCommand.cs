/*
 * A command that does nothing and always reports that it can't execute.
 */
namespace ElmeTia.ViewModel.Commands
{
    public class NullCommand : RelayCommand
    {
        public NullCommand() : base((param) => { }, (param) => false)
        {
        }
    }
}
