using System.ComponentModel;
using System.Threading;

namespace ElmeTia.Utilities
{
    class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        /// <summary>
        /// Records the worker thread so Abort can target it. An abort during DoWork ends as a
        /// cancellation rather than an error.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadInterruptedException)
            {
                e.Cancel = true; //We must set Cancel property to true!
            }
        }

        /// <summary>
        /// Disposes the worker even when DoWork never started.
        /// </summary>
        public void Abort()
        {
            if (workerThread != null)
            {
                workerThread.Interrupt(); // .NET has no Thread.Abort: the work stops where it next blocks
                workerThread = null;
            }

            Dispose();
        }
    }
}
