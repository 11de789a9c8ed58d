using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Model;

/// <summary>
/// Controls locking a device (per id) at a time
/// </summary>
public class MachineLockRegistry : IMachineLockRegistry
{
    /// <summary>
    /// A thread-safe registry for device-id locks
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks
        = new ConcurrentDictionary<string, SemaphoreSlim>();

    /// <summary>
    /// Locks a device for the duration that the caller holds on to the Releaser until its dispose needs to be called.
    /// </summary>
    /// <param name="machineID"></param>
    /// <returns></returns>
    public async Task<IDisposable> AcquireMachineLockAsync(string machineID)
    {
        // GetOrAdd may run the factory more than once under contention, but only one semaphore per
        // id is stored and handed to every caller. Entries are never removed.
        var semaphore = _locks.GetOrAdd(machineID, _ => new SemaphoreSlim(1, 1));
        // Not reentrant: a holder asking again for the same id waits forever.
        await semaphore.WaitAsync();
        return new Releaser(() => semaphore.Release());
    }

    /// <summary>
    /// Used for releasing the lock of a thread with Dispose
    /// </summary>
    private class Releaser : IDisposable
    {
        private readonly Action _release;

        public Releaser(Action release)
        {
            _release = release;
        }

        /// <summary>
        /// Dispose exactly once per acquire; every call releases the semaphore.
        /// </summary>
        public void Dispose() => _release();
    }
}
