using System;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Sets up a scheduled trigger.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Raised when the schedule fires after Start. Stop cancels further triggers.
        /// </summary>
        event EventHandler<EventArgs> Triggered;
        /// <summary>
        /// Begins the schedule.
        /// </summary>
        void Start();

        /// <summary>
        /// Cancels the schedule.
        /// </summary>
        void Stop();
    }
}
