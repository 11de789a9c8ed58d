/*
 * Gives code that needs an IDeviceManager a mutable list of devices. Searching, loading and
 * resetting finish at once with no effect, and saving and disposal do nothing. Lookup, removal,
 * replacement and addition all act directly on the list copied in the constructor.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ElmeTia.Model;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Stands for DeviceManager, which builds WPF collection views and cannot run here: a fixed
    /// list of devices, looked up by ID, with the per-device locks. Searches find nothing new.
    /// </summary>
    public class DeviceManagerDouble : IDeviceManager
    {
        private readonly List<DeviceModel> devices;

        public DeviceManagerDouble(params DeviceModel[] devices)
        {
            // Copied into a new list so Add, Remove and ReplaceDevice can change it without
            // touching the caller's array.
            this.devices = devices.ToList();
        }

        public IEnumerable<DeviceModel> Devices => devices;
        public ICollectionView DevicesView => null;
        public ICollectionView UnconfiguredDevicesView => null;
        public ConcurrentDictionary<string, object> DeviceLocks { get; } = new ConcurrentDictionary<string, object>();
        public bool IsSearching => false;

        /// <summary>
        /// Returns null when no device has the ID; if IDs repeat, the earliest in the list wins.
        /// </summary>
        public DeviceModel GetDevice(string deviceID) => devices.FirstOrDefault(device => device.ID == deviceID);

        public Task WaitForSearchToCompleteAsync() => Task.CompletedTask;
        public Task InitDevicesAsync() => Task.CompletedTask;
        public Task ResetDeviceListAsync() => Task.CompletedTask;
        public Task ResetSerialDeviceListAsync() => Task.CompletedTask;
        public Task<bool> RemoveDeviceAsync(DeviceModel device) => Task.FromResult(devices.Remove(device));
        /// <summary>
        /// Keeps the replaced device's position. A device that is not in the list gives IndexOf -1,
        /// and the indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        public void ReplaceDevice(DeviceModel oldDevice, DeviceModel newDevice) => devices[devices.IndexOf(oldDevice)] = newDevice;
        public void AddDevice(DeviceModel device) => devices.Add(device);

        public void WriteDevicesToDB()
        {
        }

        public void Dispose()
        {
        }
    }
}
