using System;
using System.ComponentModel;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Both events use BackgroundWorker delegate types, so completion handlers read failure and
    /// cancellation from RunWorkerCompletedEventArgs.Error and Cancelled.
    /// </summary>
    public interface IModalProgressViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// The event that is fired when any progress is made.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// The event that is fired when the work is completed or an error is thrown.
        /// </summary>
        event RunWorkerCompletedEventHandler WorkerCompleted;

        /// <summary>
        /// Starts work.
        /// </summary>
        void StartWork();

        /// <summary>
        /// Attempts a task abort.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        bool TryAbortTask();

        /// <summary>
        /// Run by the view when the window is closing: sets Cancel when the abort is refused.
        /// </summary>
        RelayCommand<CancelEventArgs> AbortCommand { get; }
    }
}
