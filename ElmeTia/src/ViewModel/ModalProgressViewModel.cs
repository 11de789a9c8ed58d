/*
 * Runs a supplied work delegate on an abortable background worker behind a modal progress window.
 * The constructor wires that delegate and a completion handler onto the worker. Progress reporting
 * is enabled only for determinate progress, and cancellation only when requested. `StartWork`
 * launches the worker with this view model as its argument. On completion, `WindowCloseTrigger`
 * flips to true for the view to observe. The progress and completion events forward subscriptions
 * directly to the worker.
 */
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    public class ModalProgressViewModel : ObservableObject, IModalProgressViewModel
    {
        #region Private Members

        private readonly AbortableBackgroundWorker worker;
        private readonly DoWorkEventHandler workerAction;

        #endregion

        #region Bound Properties

        private bool _windowCloseTrigger;
        /// <summary>
        /// Starts false and is set true once the work completes; SetProperty raises the change only
        /// on that transition.
        /// </summary>
        public bool WindowCloseTrigger
        {
            get { return _windowCloseTrigger; }
            set { SetProperty(ref _windowCloseTrigger, value); }
        }

        private RelayCommand<CancelEventArgs> _abortCommand;
        public RelayCommand<CancelEventArgs> AbortCommand
        {
            get
            {
                if (_abortCommand == null)
                {
                    // Created on first access and then reused.
                    _abortCommand = new RelayCommand<CancelEventArgs>(Abort);
                }
                return _abortCommand;
            }
        }

        #endregion

        #region Public Properties

        public event ProgressChangedEventHandler ProgressChanged
        {
            // Subscribers attach to the worker itself, so they receive its events as raised.
            add { worker.ProgressChanged += value; }
            remove { worker.ProgressChanged -= value; }
        }

        public event RunWorkerCompletedEventHandler WorkerCompleted
        {
            add { worker.RunWorkerCompleted += value; }
            remove { worker.RunWorkerCompleted -= value; }
        }

        #endregion

        #region Constructor

        public ModalProgressViewModel(DoWorkEventHandler workerAction, bool canCancel, bool isIndeterminate)
        {
            this.workerAction = workerAction;

            worker = new AbortableBackgroundWorker
            {
                WorkerReportsProgress = !isIndeterminate,
                WorkerSupportsCancellation = canCancel
            };

            worker.DoWork += workerAction;
            worker.RunWorkerCompleted += HandleRunWorkerCompleted;
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // Unhooks both handlers before disposing the worker.
            worker.DoWork -= workerAction;
            worker.RunWorkerCompleted -= HandleRunWorkerCompleted;
            worker.Dispose();
        }

        public void StartWork()
        {
            // Passing this instance as the argument lets the work delegate reach it through
            // DoWorkEventArgs.Argument.
            worker.RunWorkerAsync(this);
        }

        public bool TryAbortTask()
        {
            if (worker.IsBusy)
            {
                // Work that is busy but not cancellable cannot be stopped, so this reports
                // failure.
                if (!worker.WorkerSupportsCancellation)
                    return false;

                worker.Abort();
            }
            // Returns true both when nothing is running and when an abort was issued.
            return true;
        }

        #endregion

        #region Private Methods

        private void Abort(CancelEventArgs e)
        {
            // Sets Cancel when the abort is refused, so a cancellable request such as a close is
            // turned down while uncancellable work runs.
            e.Cancel = !TryAbortTask();
        }

        private void HandleRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WindowCloseTrigger = true;
        }

        #endregion
    }
}
