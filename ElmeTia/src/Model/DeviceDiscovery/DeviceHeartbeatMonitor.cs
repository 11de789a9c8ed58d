/*
 * Tracks which devices are alive from their heartbeats, keeping one one-shot timer per device ID
 * in a list guarded by a single lock. The first heartbeat from an unknown ID creates and starts a
 * timer and reports the device available. Later heartbeats restart its countdown unless it is
 * paused. When a timer elapses without a heartbeat, the device is reported lost and its timer is
 * removed and handed back to the factory. SynchronizeCache and HandleDeviceConnectionFailed drop
 * timers with no lost callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ElmeTia.Model.DeviceDiscovery
{
    public class DeviceHeartbeatMonitor : IDeviceHeartbeatMonitor
    {
        private readonly IDeviceCacheTimerFactory deviceTimerFactory;
        /// <summary>
        /// Taken by every public method and by DeviceExpired, which runs when a timer elapses, so
        /// heartbeat handling and expiry never change the list at the same time.
        /// </summary>
        private readonly object deviceCacheLock;
        private readonly List<DeviceCacheTimer> deviceCache;
        public Action<DeviceDiscoveredEventArgs> DeviceAvailableCallback { get; set; }
        public Action<DeviceLostEventArgs> DeviceUnavailableCallback { get; set; }

        public DeviceHeartbeatMonitor(IDeviceCacheTimerFactory deviceTimerFactory)
        {
            this.deviceTimerFactory = deviceTimerFactory;
            deviceCacheLock = new object();
            deviceCache = new List<DeviceCacheTimer>();
        }

        public void SynchronizeCache(IEnumerable<DeviceModel> discoveredDevices)
        {
            lock (deviceCacheLock)
            {
                // Walks backwards so that RemoveAt does not shift entries still to be visited;
                // discoveredDevices is enumerated once per cached timer.
                for (var i = deviceCache.Count - 1; i >= 0; i--)
                {
                    var cacheTimer = deviceCache[i];
                    if (!discoveredDevices.Any(device => device.ID == cacheTimer.DeviceID))
                    {
                        cacheTimer.Stop();
                        cacheTimer.Dispose();
                        deviceCache.RemoveAt(i);
                    }
                }
            }
        }

        public void HandleDeviceConnectionFailed(string deviceID)
        {
            lock (deviceCacheLock)
                deviceCache.RemoveAll(timer =>
                {
                    // Stopped as well as dropped, as in SynchronizeCache, so it cannot report the
                    // device lost later.
                    if (timer.DeviceID != deviceID)
                        return false;
                    timer.Stop();
                    timer.Dispose();
                    return true;
                });
        }

        public void HandleDeviceHeartbeat(object sender, DeviceAPI.DeviceEventData eventData)
        {
            lock (deviceCacheLock)
            {
                var deviceID = eventData.deviceId;
                var deviceCacheData = deviceCache.FirstOrDefault(timer => timer.DeviceID == deviceID);
                if (deviceCacheData == null)
                {
                    // Wired to DeviceExpired before Start so the first expiry is handled; the
                    // available callback fires only for this first heartbeat, and it runs while
                    // the lock is held.
                    var deviceCacheTimer = deviceTimerFactory.Create(deviceID);
                    deviceCacheTimer.Elapsed += new ElapsedEventHandler(DeviceExpired);
                    deviceCacheTimer.Start();
                    DeviceAvailableCallback?.Invoke(new DeviceDiscoveredEventArgs(deviceCacheTimer.DeviceID, eventData.DeviceIPAddress));
                    deviceCache.Add(deviceCacheTimer);
                }
                else if (!deviceCacheData.IsPaused)
                {
                    // Resets the countdown to the full timeout. Heartbeats for a paused device
                    // skip this, so its timer stays stopped until UnpauseTimeout.
                    deviceCacheData.Restart();
                }
            }
        }

        private void DeviceExpired(object sender, ElapsedEventArgs e)
        {
            lock (deviceCacheLock)
            {
                // AutoReset is false, so this is the timer's single expiry; it is unhooked and
                // closed before the lost callback and its removal from the list.
                var timer = sender as DeviceCacheTimer;
                timer.Elapsed -= new ElapsedEventHandler(DeviceExpired);
                timer.Close();
                DeviceUnavailableCallback?.Invoke(new DeviceLostEventArgs(timer.DeviceID));
                deviceCache.Remove(timer);
                deviceTimerFactory.Destroy(timer);
            }
        }

        /// <summary>
        /// Unknown IDs are ignored; Pause stops the countdown so no loss is reported while paused.
        /// </summary>
        public void PauseTimeout(string deviceID)
        {
            lock (deviceCacheLock)
            {
                var deviceCacheData = deviceCache.FirstOrDefault(timer => timer.DeviceID == deviceID);
                if (deviceCacheData != null)
                    deviceCacheData.Pause();
            }
        }

        public void UnpauseTimeout(string deviceID)
        {
            lock (deviceCacheLock)
            {
                var deviceCacheData = deviceCache.FirstOrDefault(timer => timer.DeviceID == deviceID);
                if (deviceCacheData != null)
                    deviceCacheData.Unpause();
            }
        }
    }
}
