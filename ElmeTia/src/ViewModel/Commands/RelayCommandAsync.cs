using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElmeTia.Logging;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by
    /// invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    public class RelayCommandAsync<T> : RelayCommandBase<T>, IAsyncCommand
    {
        /// <summary>
        /// Protected so that subclasses using the parameterless constructor can assign it.
        /// </summary>
        protected Func<T, Task> execute;

        private readonly Action<Exception> exceptionHandler;

        /// <summary>
        /// True while execute is running. It makes CanExecute return false, so further runs are
        /// rejected until the current one ends.
        /// </summary>
        private bool isExecuting = false;

        protected RelayCommandAsync()
        {
            execute = null;
            exceptionHandler = DefaultExceptionHandler;
            isExecuting = false;
        }

        public RelayCommandAsync(Func<T, Task> execute, Action<Exception> exceptionHandler = null) : this(execute, null, exceptionHandler) { }

        public RelayCommandAsync(Func<T, Task> execute, Predicate<T> canExecute, Action<Exception> exceptionHandler = null) : base(canExecute)
        {
            this.execute = execute;
            this.exceptionHandler = exceptionHandler ?? DefaultExceptionHandler;
            isExecuting = false;
        }

        public override bool CanExecute(object parameter)
        {
            // isExecuting is tested first, so the predicate is not evaluated during a run.
            return !isExecuting && (canExecute == null || canExecute.Invoke((T) parameter));
        }

        public override void Execute(object parameter)
        {
            // ICommand.Execute is synchronous, so the work is queued to the thread pool. This
            // method returns at once; no caller awaits the task, so its failure is logged.
            Task.Run(async () => await ExecuteAsync(parameter)).ContinueWith(task => Log.Exception(task.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }

        public virtual async Task ExecuteAsync(object parameter)
        {
            // CanExecute is checked again here, so a call made during a run only triggers the
            // requery.
            if (CanExecute(parameter))
            {
                try
                {
                    // Set inside the try so that the finally block always clears it.
                    isExecuting = true;
                    await execute((T) parameter);
                }
                catch(Exception ex)
                {
                    // The handler decides whether the exception propagates. The default handler
                    // rethrows it.
                    exceptionHandler(ex);
                }
                finally
                {
                    isExecuting = false;
                }
            }

            // The requery always runs, even when nothing executed, so bound controls re-enable
            // once isExecuting is cleared.
            ForceCommandExecutionRequery();
        }

        protected virtual void ForceCommandExecutionRequery()
        {
            // Marshalled through the dispatcher because this method may finish off the UI thread.
            Dispatcher.TheDispatcher.Invoke(() => { CommandManager.InvalidateRequerySuggested(); });
        }

        private void DefaultExceptionHandler(Exception ex)
        {
            // Rethrows to whoever awaits ExecuteAsync.
            throw ex;
        }
    }
}
