/*
 * A one-shot countdown for each device, lasting the heartbeat timeout from settings. Restart
 * begins the full interval again, and Pause stops it and sets a flag that callers check before
 * restarting it.
 */
using System.Timers;

namespace ElmeTia.Model.DeviceDiscovery
{
    public class DeviceCacheTimer : Timer
    {
        public string DeviceID { get; }

        public bool IsPaused { get; private set; }

        public DeviceCacheTimer(string deviceID, IApplicationSettingsProvider settingsProvider) : base(settingsProvider.HeartbeatTimeout)
        {
            DeviceID = deviceID;
            AutoReset = false;
            IsPaused = false;
        }

        public void Pause()
        {
            Stop();
            IsPaused = true;
        }

        public void Unpause()
        {
            IsPaused = false;
            Restart();
        }

        public void Restart()
        {
            Stop();
            Start();
        }
    }
}
