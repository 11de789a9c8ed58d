/*
 * Contract for the device list: the devices as a sequence and two collection views, per-device
 * lock objects, search state and waiting, reset and initialisation, and lookup, add, replace,
 * remove and database write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Logging;
using ElmeTia.Model.Brother.SNMP;
using ElmeTia.Model.SFTP;
using ElmeTia.ViewModel;
using Microsoft.EntityFrameworkCore;
using Renci.SshNet;

namespace ElmeTia.Model
{
    public interface IDeviceManager : IDisposable
    {
        IEnumerable<DeviceModel> Devices { get;}
        ICollectionView DevicesView { get;}
        ICollectionView UnconfiguredDevicesView { get; }

        /// <summary>
        /// A concurrent dictionary, so lock objects can be looked up or added from several threads
        /// at once.
        /// </summary>
        ConcurrentDictionary<string, object> DeviceLocks { get; }
        bool IsSearching { get; }
        Task WaitForSearchToCompleteAsync();
        Task InitDevicesAsync();
        Task ResetDeviceListAsync();
        Task ResetSerialDeviceListAsync();

        DeviceModel GetDevice(string deviceID);
        Task<bool> RemoveDeviceAsync(DeviceModel device);
        void ReplaceDevice(DeviceModel oldDevice, DeviceModel newDevice);
        void AddDevice(DeviceModel device);
        void WriteDevicesToDB();
    }
}
