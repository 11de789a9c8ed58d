using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Model.Interop;

namespace ElmeTia.Model.Security
{
    /// <summary>
    /// Device licences through the native engine. A device is put on the wait list when its
    /// licensing starts, and leaves it once the engine reports its licence valid. RunAsync checks
    /// the licence server connection and the waiting devices every CheckInterval.
    /// </summary>
    public class LicenseChecker : ILicenseChecker
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);

        private readonly INativeInteropInterface interopInterface;
        private readonly HashSet<string> waitingDevices = new HashSet<string>();
        /// <summary>
        /// Null until the first check, so the first result is always reported.
        /// </summary>
        private bool? licenseServerConnection;

        public event EventHandler<LicenseServerConnectionChangedEventArgs> LicenseServerConnectionChanged;

        public bool LicenseServerConnectionExists => licenseServerConnection == true;

        public LicenseChecker(INativeInteropInterface interopInterface)
        {
            this.interopInterface = interopInterface;
        }

        /// <summary>
        /// Throws LicensingException when the engine refuses; the device is then not put on the
        /// wait list.
        /// </summary>
        public void InitDeviceLicense(string deviceID)
        {
            interopInterface.InitializeDeviceLicensing(deviceID);
            lock (waitingDevices)
            {
                waitingDevices.Add(deviceID);
            }
        }

        /// <summary>
        /// Runs for the rest of the program.
        /// </summary>
        public async Task RunAsync()
        {
            while (true)
            {
                await Task.Run(() =>
                {
                    CheckLicenseServerConnection();
                    CheckWaitingDevices();
                });
                await Task.Delay(CheckInterval);
            }
        }

        private void CheckLicenseServerConnection()
        {
            bool connectionExists;
            try
            {
                connectionExists = interopInterface.CheckLicenseServerConnection();
            }
            catch (InteropException e)
            {
                Log.Exception(e, "Failed to check the licence server connection");
                connectionExists = false;
            }

            if (licenseServerConnection != connectionExists)
            {
                licenseServerConnection = connectionExists;
                LicenseServerConnectionChanged?.Invoke(this, new LicenseServerConnectionChangedEventArgs(connectionExists));
            }
        }

        private void CheckWaitingDevices()
        {
            List<string> devices;
            lock (waitingDevices)
            {
                devices = waitingDevices.ToList();
            }

            foreach (var deviceID in devices)
            {
                try
                {
                    interopInterface.QueryDeviceLicenseStatus(deviceID);
                    lock (waitingDevices)
                    {
                        waitingDevices.Remove(deviceID);
                    }
                    Log.Info($"Device (Tag {deviceID}) is licensed");
                }
                catch (LicensingException e)
                {
                    Log.Exception(e, $"Device (Tag {deviceID}) is still waiting for its licence");
                }
            }
        }
    }
}
