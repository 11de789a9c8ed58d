/*
 * Disposable view model exposing the command that removes a machine.
 */
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    public interface IDeleteMachineViewModel : IViewModel, System.IDisposable
    {
        RemoveMachineCommand RemoveMachineCommand { get; }
    }
}
