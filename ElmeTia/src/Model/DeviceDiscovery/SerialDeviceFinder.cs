using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// This classes handles monitoring devices plugins.
    /// </summary>
    public sealed class SerialDeviceFinder : ISerialDeviceFinder
    {
        /// <summary>
        /// Both watchers are created in MonitorDeviceChanges and torn down in Dispose.
        /// </summary>
        private ManagementEventWatcher arrival;
        private ManagementEventWatcher removal;

        /// <summary>
        /// This event fires when any ENC-UB device Ports change.
        /// </summary>
        public event EventHandler<DevicePortChangedArgs> DevicePortChanged;


        /// <summary>
        /// Replaced with a fresh list on every change event, never modified in place.
        /// </summary>
        public List<string> ConnectedDevicePorts { get; private set; }

        // Used to defensively avoid race conditions. Note: Not designed to handle missed events. 
        private readonly object connectedDevicePortsLock = new object();

        public SerialDeviceFinder()
        {
            // Initial snapshot is taken before the watchers start, so the first event is compared
            // against it.
            this.ConnectedDevicePorts = USBDeviceFinder.GetConnectedDevicePorts();
            this.MonitorDeviceChanges();
        }

        public void Dispose()
        {
            this.arrival.EventArrived -= new EventArrivedEventHandler(this.DeviceInserted);
            this.removal.EventArrived -= new EventArrivedEventHandler(this.DeviceRemoved);
            try
            {
                this.arrival.Stop();
                this.removal.Stop();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, $"Disposal exception");
            }
            this.arrival.Dispose();
            this.removal.Dispose();
        }

        private void MonitorDeviceChanges()
        {
            try
            {
                // EventType 2 is device arrival and 3 is removal. These fire for any device, not
                // just matching ones; RaiseDevicePortChanged filters by comparing port lists.
                this.arrival = new ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2"));
                this.removal = new ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3"));

                this.arrival.EventArrived += new EventArrivedEventHandler(this.DeviceInserted);
                this.removal.EventArrived += new EventArrivedEventHandler(this.DeviceRemoved);

                this.arrival.Start();
                this.removal.Start();
            }
            catch (ManagementException ex)
            {
                // If WMI setup fails, this is only logged and no port change events are raised.
                Log.Exception(ex, "Exception while monitoring serial device state.");
            }
        }

        /// <summary>
        /// This handler is called when a device PnP Entity is detected.
        /// </summary>
        public void DeviceInserted(object sender, EventArrivedEventArgs e)
        {
            this.RaiseDevicePortChanged(PortChangedEventType.Insertion);
        }

        /// <summary>
        /// This handler is called when a device PnP Entity is removed.
        /// </summary>
        public void DeviceRemoved(object sender, EventArrivedEventArgs e)
        {
            this.RaiseDevicePortChanged(PortChangedEventType.Removal);
        }

        /// <summary>
        /// Handlers for PnP ECC plugging/unplugging events.
        /// 
        /// This is not race condition safe: inserting and removing the same device at once may leave
        /// ConnectedDevicePorts without any information about what device was plugged/unplugged.
        /// </summary>
        /// <param name="eventType"></param>
        private void RaiseDevicePortChanged(PortChangedEventType eventType)
        {
            // Queried before the lock is taken, so two close events may read port lists in one
            // order and apply them in the other.
            var connectedPorts = USBDeviceFinder.GetConnectedDevicePorts();

            // This potentially defensive. It will not, however, make this method race condition safe.
            lock (connectedDevicePortsLock)
            {
                if (eventType == PortChangedEventType.Insertion)
                {
                    // Reports only ports new since the last snapshot. Old {COM3} and new {COM3,
                    // COM5} report COM5; an arrival with no new matching port raises nothing.
                    var addedPorts = connectedPorts.Except(ConnectedDevicePorts).ToList();

                    // Update connected ports
                    ConnectedDevicePorts = connectedPorts;

                    if (addedPorts.Count > 0)
                        DevicePortChanged?.Invoke(null, new DevicePortChangedArgs(eventType, addedPorts));
                }
                else if (eventType == PortChangedEventType.Removal)
                {
                    // Old {COM3, COM5} and new {COM3} report COM5.
                    var removedPorts = ConnectedDevicePorts.Except(connectedPorts).ToList();

                    // Update connected ports
                    ConnectedDevicePorts = connectedPorts;

                    if (removedPorts.Count > 0)
                        DevicePortChanged?.Invoke(null, new DevicePortChangedArgs(eventType, removedPorts));
                }
            }
        }
    }
}
