/*
 * Accepts raw JSON bodies of device debug and business events and deserializes them strictly into
 * DeviceEventData. It stamps each with the sender's IP and drops events whose deviceId the device
 * manager doesn't know. Debug events are logged and raised only as Heartbeat. Business events are
 * routed by their type string to a per-type handler, which logs the event and raises the matching
 * public event on a thread-pool task. The constructor wires every one of the sixteen events to the
 * heartbeat monitor, so any event from a known device counts as a sign of life. Empty bodies,
 * malformed JSON and unknown business types are rejected with a 422 HttpException.
 */
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace ElmeTia.Model
{
    public class DeviceListenerEventManager : IDeviceListenerEventManager
    {
        private readonly IDeviceHeartbeatMonitor heartbeatMonitor;
        private readonly IDeviceManager deviceManager;
        /// <summary>
        /// Keys are compared with the default ordinal, case-sensitive comparer, so "Heartbeat"
        /// would not match "heartbeat".
        /// </summary>
        private readonly Dictionary<string, Action<DeviceEventData>> eventTypeHandlers;

        public event DeviceListenerEventHandler Heartbeat;

        public event DeviceListenerEventHandler PowerOn;
        public event DeviceListenerEventHandler PowerOff;
        public event DeviceListenerEventHandler FactoryResetInit;
        public event DeviceListenerEventHandler FirmwareUpdateInit;
        public event DeviceListenerEventHandler BarcodeRead;
        public event DeviceListenerEventHandler MotionStart;
        public event DeviceListenerEventHandler MotionStop;
        public event DeviceListenerEventHandler MotionError;
        public event DeviceListenerEventHandler WifiConnected;
        public event DeviceListenerEventHandler WifiDisconnected;
        public event DeviceListenerEventHandler WifiRollback;
        public event DeviceListenerEventHandler BarcodeScannerConnected;
        public event DeviceListenerEventHandler BarcodeScannerDisconnected;
        public event DeviceListenerEventHandler LogListenerConnected;
        public event DeviceListenerEventHandler LogListenerDisconnected;

        public DeviceListenerEventManager(
            IDeviceHeartbeatMonitor heartbeatMonitor,
            IDeviceManager deviceManager)
        {
            this.heartbeatMonitor = heartbeatMonitor;
            this.deviceManager = deviceManager;
            // Adding an event type needs an entry here, a public event, a handler method, and
            // matching subscribe and unsubscribe lines below.
            eventTypeHandlers = new Dictionary<string, Action<DeviceEventData>>()
            {
                { "heartbeat", HandleHeartbeat },
                { "power_on", HandlePowerOn },
                { "power_off", HandlePowerOff },
                { "factory_reset_init", HandleFactoryResetInit },
                { "firmware_update_init", HandleFirmwareUpdateInit },
                { "barcode_read", HandleBarcodeRead },
                { "motion_start", HandleMotionStart },
                { "motion_stop", HandleMotionStop },
                { "motion_error", HandleMotionError },
                { "wifi_connected", HandleWifiConnected },
                { "wifi_disconnected", HandleWifiDisconnected },
                { "wifi_rollback", HandleWifiRollback },
                { "barcode_scanner_connected", HandleBarcodeScannerConnected },
                { "barcode_scanner_disconnected", HandleBarcodeScannerDisconnected },
                { "log_listener_connected", HandleLogListenerConnected },
                { "log_listener_disconnected", HandleLogListenerDisconnected }
            };

            // The monitor sees every event type, not only heartbeats, because each one is
            // subscribed to HandleDeviceHeartbeat.
            Heartbeat += heartbeatMonitor.HandleDeviceHeartbeat;

            PowerOn += heartbeatMonitor.HandleDeviceHeartbeat;
            PowerOff += heartbeatMonitor.HandleDeviceHeartbeat;
            FactoryResetInit += heartbeatMonitor.HandleDeviceHeartbeat;
            FirmwareUpdateInit += heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeRead += heartbeatMonitor.HandleDeviceHeartbeat;
            MotionStart += heartbeatMonitor.HandleDeviceHeartbeat;
            MotionStop += heartbeatMonitor.HandleDeviceHeartbeat;
            MotionError += heartbeatMonitor.HandleDeviceHeartbeat;
            WifiConnected += heartbeatMonitor.HandleDeviceHeartbeat;
            WifiDisconnected += heartbeatMonitor.HandleDeviceHeartbeat;
            WifiRollback += heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeScannerConnected += heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeScannerDisconnected += heartbeatMonitor.HandleDeviceHeartbeat;
            LogListenerConnected += heartbeatMonitor.HandleDeviceHeartbeat;
            LogListenerDisconnected += heartbeatMonitor.HandleDeviceHeartbeat;
        }

        /// <summary>
        /// Detaches the same sixteen subscriptions the constructor made; outside subscribers stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            Heartbeat -= heartbeatMonitor.HandleDeviceHeartbeat;

            PowerOn -= heartbeatMonitor.HandleDeviceHeartbeat;
            PowerOff -= heartbeatMonitor.HandleDeviceHeartbeat;
            FactoryResetInit -= heartbeatMonitor.HandleDeviceHeartbeat;
            FirmwareUpdateInit -= heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeRead -= heartbeatMonitor.HandleDeviceHeartbeat;
            MotionStart -= heartbeatMonitor.HandleDeviceHeartbeat;
            MotionStop -= heartbeatMonitor.HandleDeviceHeartbeat;
            MotionError -= heartbeatMonitor.HandleDeviceHeartbeat;
            WifiConnected -= heartbeatMonitor.HandleDeviceHeartbeat;
            WifiDisconnected -= heartbeatMonitor.HandleDeviceHeartbeat;
            WifiRollback -= heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeScannerConnected -= heartbeatMonitor.HandleDeviceHeartbeat;
            BarcodeScannerDisconnected -= heartbeatMonitor.HandleDeviceHeartbeat;
            LogListenerConnected -= heartbeatMonitor.HandleDeviceHeartbeat;
            LogListenerDisconnected -= heartbeatMonitor.HandleDeviceHeartbeat;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike business events.
        /// </summary>
        public void HandleDebugEvent(string eventBody, string sourceIP)
        {
            if (string.IsNullOrEmpty(eventBody))
            {
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, "Event body is empty");
            }

            DeviceEventData eventData;
            try
            {
                // Strict settings make any JSON property unknown to DeviceEventData fail here as a
                // JsonException, which becomes a 422.
                eventData = JsonConvert.DeserializeObject<DeviceEventData>(eventBody, GetSerializerSettings());
                eventData.DeviceIPAddress = sourceIP;
            }
            catch (JsonException exception)
            {
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, exception.Message);
            }

            // Events from unregistered devices are dropped silently, and the caller sees success.
            if (deviceManager.GetDevice(eventData.deviceId) == null)
            {
                return;
            }

            // Debug messages count as heartbeats. The event's type field is logged as its log
            // level rather than used for dispatch.
            Heartbeat?.Invoke(this, eventData);
            Log.Info(
                $"Device Debug Message: " +
                $"[Time: {eventData.time}] " +
                $"[Event ID: {eventData.id}] " +
                $"[Log Level: {eventData.type}] " +
                $"[Device ID: {eventData.deviceId}]: " +
                $"{eventData.supplemental}");
        }

        /// <summary>
        /// Validation runs synchronously, so errors still reach the caller as HttpException; the
        /// handler itself runs later on a task.
        /// </summary>
        public void HandleBusinessEvent(string eventBody, string sourceIP)
        {
            if (string.IsNullOrEmpty(eventBody))
            {
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, "Event body is empty");
            }

            DeviceEventData eventData;
            try
            {
                eventData = JsonConvert.DeserializeObject<DeviceEventData>(eventBody, GetSerializerSettings());
                eventData.DeviceIPAddress = sourceIP;
            }
            catch (JsonException exception)
            {
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, exception.Message);
            }

            if (deviceManager.GetDevice(eventData.deviceId) == null)
            {
                return;
            }

            // The device check runs first, so an unknown device with an invalid type returns
            // silently instead of getting a 422.
            if (!eventTypeHandlers.TryGetValue(eventData.type, out var handler))
            {
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity,
                    $"Invalid event type \"{eventData.type}\".");
            }

            // Fire-and-forget: this returns before the handler runs, and any exception it throws
            // is not seen by the caller.
            _ = Task.Run(() => handler(eventData));
        }

        private void HandleHeartbeat(DeviceEventData data)
        {
            Heartbeat?.Invoke(this, data);
        }

        private void HandlePowerOn(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            PowerOn?.Invoke(this, data);
        }

        private void HandlePowerOff(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            PowerOff?.Invoke(this, data);
        }

        private void HandleFactoryResetInit(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            FactoryResetInit?.Invoke(this, data);
        }

        private void HandleFirmwareUpdateInit(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            FirmwareUpdateInit?.Invoke(this, data);
        }

        /// <summary>
        /// The event is always logged. BarcodeRead is raised only for barcodes at most one minute
        /// old, so a stale scan also does not reach the heartbeat monitor.
        /// </summary>
        private void HandleBarcodeRead(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));

            // Ignore outdated barcodes
            if (!EventOlderThan(data, TimeSpan.FromMinutes(1)))
            {
                BarcodeRead?.Invoke(this, data);
            }
        }

        private void HandleMotionStart(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            MotionStart?.Invoke(this, data);
        }

        private void HandleMotionStop(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            MotionStop?.Invoke(this, data);
        }

        private void HandleMotionError(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            MotionError?.Invoke(this, data);
        }

        private void HandleWifiConnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            WifiConnected?.Invoke(this, data);
        }

        private void HandleWifiDisconnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            WifiDisconnected?.Invoke(this, data);
        }

        private void HandleWifiRollback(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            WifiRollback?.Invoke(this, data);
        }

        private void HandleBarcodeScannerConnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            BarcodeScannerConnected?.Invoke(this, data);
        }

        private void HandleBarcodeScannerDisconnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            BarcodeScannerDisconnected?.Invoke(this, data);
        }

        private void HandleLogListenerConnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            LogListenerConnected?.Invoke(this, data);
        }

        private void HandleLogListenerDisconnected(DeviceEventData data)
        {
            Log.Info(CreateEventLogString(data));
            LogListenerDisconnected?.Invoke(this, data);
        }

        /// <summary>
        /// A new settings object is built on each call. MissingMemberHandling.Error is what rejects
        /// unexpected properties.
        /// </summary>
        private JsonSerializerSettings GetSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Error
            };
        }

        /// <summary>
        /// Unlike the debug log line, the event type is shown in parentheses before the
        /// supplemental text.
        /// </summary>
        private string CreateEventLogString(DeviceEventData data)
        {
            return $"Device Event: " +
                $"[Time: {data.time}] " +
                $"[Event ID: {data.id}] " +
                $"[Device ID: {data.deviceId}]: " +
                $"({data.type}) {data.supplemental}";
        }

        /// <summary>
        /// Returns whether the <paramref name="eventData"/> object timestamp was sent
        /// longer than the <paramref name="age"/> argument ago.
        /// </summary>
        private bool EventOlderThan(DeviceEventData eventData, TimeSpan age)
        {
            // A time with no zone is read as UTC and any offset is converted to UTC, using
            // invariant culture. An unparseable time throws here, which stops HandleBarcodeRead
            // before the event is raised.
            var now = DateTime.UtcNow;
            DateTime time = DateTime.Parse(eventData.time,
                DateTimeFormatInfo.InvariantInfo,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

            var timeAfter = now.Subtract(time);
            // With age one minute, an event 90 s old returns true here and one 30 s old goes on to
            // the next check.
            if (timeAfter > age)
            {
                return true;
            }

            // A negative gap, from an event stamped 5 s in the future, can never exceed a positive
            // age. It gets here, is logged as a clock problem and is treated as old.
            if (timeAfter.TotalMilliseconds < 0)
            {
                Log.Error("Device event occured after the current clock time. " +
                          "Device clock may be out of sync.");
                return true;
            }

            return false;
        }
    }
}
