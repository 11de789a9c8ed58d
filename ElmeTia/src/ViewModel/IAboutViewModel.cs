/*
 * About view model exposing one command for opening links.
 */
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    public interface IAboutViewModel : IViewModel
    {
        ICommand OpenLinkCommand { get; }
    }
}
