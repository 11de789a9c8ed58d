using System;
using System.Threading.Tasks;

namespace ElmeTia.Model.Security
{
    public interface ILicenseChecker
    {
        /// <summary>
        /// Raised when the license server connection changes. Subscribers that attach later can
        /// read LicenseServerConnectionExists instead of waiting for an event.
        /// </summary>
        event EventHandler<LicenseServerConnectionChangedEventArgs> LicenseServerConnectionChanged;

        bool LicenseServerConnectionExists {  get; }
        /// <summary>
        /// Adds the device to the wait list for a license.
        /// </summary>
        /// <param name="deviceID">Identifier for the device to add.</param>
        void InitDeviceLicense(string deviceID);

        /// <summary>
        /// Starts the main task for asynchronously checking the license statuses of all added devices.
        /// </summary>
        /// <returns>A Task encapsulating the main loop of the license checker.</returns>
        Task RunAsync();
    }
}
