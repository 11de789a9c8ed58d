/*
 * Adds a CommandCompleted event to RelayCommand, so a command can hand a result to its subscribers
 * by calling NotifyCommandCompleted from its execute delegate. The single-argument form fixes that
 * result type to bool.
 */
using System;

namespace ElmeTia.ViewModel.Commands
{
    public class CallbackRelayCommand<TArg, TResult> : RelayCommand<TArg>, ICallbackRelayCommand<TArg,TResult>
    {
        public event EventHandler<CommandCompletedEventArgs<TResult>> CommandCompleted;

        protected void NotifyCommandCompleted(TResult returnVal)
        {
            CommandCompleted?.Invoke(this, new CommandCompletedEventArgs<TResult>(returnVal));
        }

        public CallbackRelayCommand()
        {
        }

        public CallbackRelayCommand(Action<TArg> execute, Predicate<TArg> canExecute) : base(execute, canExecute)
        {
        }
    }

    public class CallbackRelayCommand<TArg> : CallbackRelayCommand<TArg, bool>
    {
        public CallbackRelayCommand()
        {
        }
    }
}
