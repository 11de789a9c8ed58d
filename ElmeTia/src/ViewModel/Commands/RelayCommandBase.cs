/*
 * Base for the relay commands, holding the optional canExecute predicate. CanExecuteChanged is
 * routed to CommandManager.RequerySuggested, so bound controls re-check CanExecute whenever WPF
 * suggests a requery rather than when the command itself raises an event.
 */
using System;
using System.Windows.Input;

namespace ElmeTia.ViewModel.Commands
{
    public abstract class RelayCommandBase<T> : ICommand
    {
        protected Predicate<T> canExecute;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        protected RelayCommandBase()
        {
            canExecute = null;
        }

        protected RelayCommandBase(Predicate<T> canExecute)
        {
            this.canExecute = canExecute;
        }

        /// <summary>
        /// A ready-made predicate for commands that need a non-null parameter.
        /// </summary>
        protected static bool HasParam(object param)
        {
            return param != null;
        }
    }
}
