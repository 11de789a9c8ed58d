using System;
using System.Threading.Tasks;

namespace ElmeTia.Model
{
    /// <summary>
    /// One lock per machine ID.
    /// </summary>
    public interface IMachineLockRegistry
    {
        /// <summary>
        /// Waits for the machine's lock; disposing the result releases it.
        /// </summary>
        Task<IDisposable> AcquireMachineLockAsync(string machineID);
    }
}
