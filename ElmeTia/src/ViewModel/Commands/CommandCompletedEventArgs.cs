using System;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Carries the value a callback command passes to NotifyCommandCompleted. It cannot change
    /// after construction.
    /// </summary>
    public class CommandCompletedEventArgs<T> : EventArgs
    {
        public T ReturnValue { get; }

        /// <summary>
        /// Called on completion of a command
        /// </summary>
        /// <param name="returnValue">the value returned by the command</param>
        public CommandCompletedEventArgs(T returnValue)
        {
            ReturnValue = returnValue;
        }
    }
}
