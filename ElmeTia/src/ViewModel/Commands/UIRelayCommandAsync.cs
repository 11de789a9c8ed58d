using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by
    /// invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    public class UIRelayCommandAsync<T> : RelayCommandAsync<T>
    {
        /// <summary>
        /// Variant whose work runs on the UI thread through the dispatcher.
        /// </summary>
        protected UIRelayCommandAsync() : base() { }

        public UIRelayCommandAsync(Func<T, Task> execute, Action<Exception> exceptionHandler = null) : base(execute, null, exceptionHandler) { }

        public UIRelayCommandAsync(Func<T, Task> execute, Predicate<T> canExecute, Action<Exception> exceptionHandler = null) : base(execute, canExecute, exceptionHandler) { }

        public override async Task ExecuteAsync(object parameter)
        {
            // The async lambda starts on the dispatcher thread. Awaiting the task it returns waits
            // for the whole run, including the requery.
            await Dispatcher.TheDispatcher.Invoke(async () => { await base.ExecuteAsync(parameter); });
        }

        protected override void ForceCommandExecutionRequery()
        {
            // Already on the UI thread here, so the requery is invalidated directly.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
