/*
 * Command that raises CommandCompleted carrying a TResult value.
 */
using System;
using System.Windows.Input;

namespace ElmeTia.ViewModel.Commands
{
    public interface ICallbackRelayCommand<TArg, TResult> : ICommand
    {
        event EventHandler<CommandCompletedEventArgs<TResult>> CommandCompleted;
    }
}
