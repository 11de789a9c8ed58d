using System;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by
    /// invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    public class RelayCommand<T> : RelayCommandBase<T>
    {
        /// <summary>
        /// Protected so that subclasses using the parameterless constructor can assign it in their
        /// own constructor.
        /// </summary>
        protected Action<T> execute;

        // Constructor called by some descendants
        protected RelayCommand()
        {
            // Left null here. A subclass must set it before Execute runs, or Execute throws
            // NullReferenceException.
            execute = null;
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// <param name="execute">The execution logic. A null object or a reference to a non-existant method will result in undefined behavior.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute) : base(canExecute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic. A null object or a reference to a non-existant method will result in undefined behavior.</param>
        public RelayCommand(Action<T> execute) : this(execute, null) { }

        /// <summary>
        /// Evaluates the predicate for this command once
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>True/False on CanExecute</returns>
        public override bool CanExecute(object parameter)
        {
            // A null predicate means always enabled. The cast throws InvalidCastException for a
            // parameter that is not a T, and NullReferenceException for null when T is a value
            // type.
            return canExecute?.Invoke((T) parameter) ?? true;
        }

        /// <summary>
        /// Invokes the delegate function that performs the task of this command.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            // Does not consult CanExecute. Callers such as RelayCommandManager check it first.
            execute((T)parameter);
        }
    }

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by
    /// invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        // Constructor called by some descendants
        protected RelayCommand()
        {
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// <param name="execute">The execution logic. A null object or a reference to a non-existant method will result in undefined behavior.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute) { }

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic. A null object or a reference to a non-existant method will result in undefined behavior.</param>
        public RelayCommand(Action<object> execute) : base(execute, null) { }
    }
}
