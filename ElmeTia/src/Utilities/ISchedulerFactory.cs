/*
 * Creates interval schedulers and destroys any scheduler given back.
 */
using System;

namespace ElmeTia.Utilities
{
    public interface ISchedulerFactory
    {
        IIntervalScheduler CreateIntervalScheduler(TimeSpan interval);

        void Destroy(IScheduler scheduler);
    }
}
