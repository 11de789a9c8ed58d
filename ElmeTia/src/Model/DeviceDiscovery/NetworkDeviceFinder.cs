/*
 * Finds devices on the local network with SSDP and ties them to already linked devices. One SSDP
 * locator is kept per adapter IP; a search runs on all of them at once, merges the answers by USN,
 * and the locators are rebuilt when adapters change or a search hits a socket error. searchLock
 * keeps searches and rebuilds from overlapping, while a second semaphore guards the shared HTTP
 * client that fetches device descriptions, which is replaced when proxy settings change.
 * FilterCompatibleNetworkDevices attaches connection details to matching linked devices, then
 * syncs the heartbeat monitor cache.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.ViewModel.Commands;
using Rssdp;
using Rssdp.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Model.DeviceDiscovery
{
    public class NetworkDeviceFinder
       : INetworkDeviceFinder
    {
        /// <summary>
        /// Can be used to execute arbitrary code when a device is first discovered.
        /// </summary>
        public Action<DeviceDiscoveredEventArgs> DeviceAvailableCallback
        {
            // The callbacks live on the heartbeat monitor; this property only reads and replaces
            // the monitor's delegate.
            get => this.heartbeatMonitor.DeviceAvailableCallback;
            set => this.heartbeatMonitor.DeviceAvailableCallback = value;
        }

        /// <summary>
        /// Can be used to execute arbitrary code when a device is lost.
        /// </summary>
        public Action<DeviceLostEventArgs> DeviceUnavailableCallback
        {
            get => this.heartbeatMonitor.DeviceUnavailableCallback;
            set => this.heartbeatMonitor.DeviceUnavailableCallback = value;
        }

        /// <summary>
        /// Set inside searchLock by FindDevicesAsync and read without the lock by the
        /// adapter-change handler to decide whether to await the current search.
        /// </summary>
        public bool IsSearching { get; private set; }

        private readonly INetworkAdapterManager networkAdapterManager;
        /// <summary>
        /// One locator per adapter IP, filled lazily by RunSearch or rebuilt by ResetLocators, and
        /// emptied by Dispose.
        /// </summary>
        private readonly List<SsdpDeviceLocator> locators;
        private readonly IDeviceHeartbeatMonitor heartbeatMonitor;
        private readonly IRelayCommandManager relayCommandManager;
        private readonly IApplicationSettingsProvider settingsProvider;
        private readonly IDeviceHttpClientFactory httpClientFactory;
        private readonly IKeyStorage keyStorage;

        /// <summary>
        /// Replaced on proxy changes, so every use goes through deviceInfoClientSemaphore to keep
        /// it from being disposed mid-request.
        /// </summary>
        private DeviceHttpClient deviceInfoClient;
        private readonly SemaphoreSlim deviceInfoClientSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim searchLock;
        /// <summary>
        /// Keeps the latest RunSearch task even after it finishes; awaiting a finished task returns
        /// at once.
        /// </summary>
        private Task<IEnumerable<DiscoveredSsdpDevice>> searchTask;
        /// <summary>
        /// Used both as the SSDP search target and as each locator's notification filter.
        /// </summary>
        private readonly string deviceType;

        public NetworkDeviceFinder(
            INetworkAdapterManager networkAdapterManager,
            IDeviceHeartbeatMonitor heartbeatMonitor,
            IRelayCommandManager relayCommandManager,
            IApplicationSettingsProvider settingsProvider,
            IDeviceHttpClientFactory httpClientFactory,
            IDeviceProdDiff prodDiff,
            IKeyStorage keyStorage)
        {
            this.networkAdapterManager = networkAdapterManager;
            this.heartbeatMonitor = heartbeatMonitor;
            this.relayCommandManager = relayCommandManager;
            this.settingsProvider = settingsProvider;
            this.locators = new List<SsdpDeviceLocator>();
            this.httpClientFactory = httpClientFactory;
            this.deviceInfoClient = httpClientFactory.Create<DeviceHttpClient>();
            this.keyStorage = keyStorage;
            this.searchTask = null;
            this.IsSearching = false;
            this.searchLock = new SemaphoreSlim(1, 1);
            this.deviceType = prodDiff.SSDPDeviceType;

            this.networkAdapterManager.AdaptersChanged += this.NetworkAdapterChangedHandler;
            this.settingsProvider.ProxySettingsChangedEvent += this.ProxySettingsChanged;
        }

        private void ProxySettingsChanged(object sender, EventArgs e)
        {
            // Blocks the thread raising the event until any in-flight GetDeviceInfo call has
            // released the semaphore, so the old client is not disposed while a request is using
            // it.
            this.deviceInfoClientSemaphore.Wait();
            try
            {
                this.deviceInfoClient?.Dispose();
                this.deviceInfoClient = new DeviceHttpClient(this.settingsProvider);
            }
            finally
            {
                this.deviceInfoClientSemaphore.Release();
            }
        }

        public void Dispose()
        {
            // Handlers are detached before the semaphores they use are disposed.
            this.settingsProvider.ProxySettingsChangedEvent -= this.ProxySettingsChanged;
            this.searchLock.Dispose();
            this.networkAdapterManager.AdaptersChanged -= this.NetworkAdapterChangedHandler;
            this.httpClientFactory.Destroy(this.deviceInfoClient);
            this.deviceInfoClientSemaphore.Dispose();

            foreach (var locator in this.locators)
                locator.Dispose();
            this.locators.Clear();
        }

        public async Task<IEnumerable<DiscoveredSsdpDevice>> FindDevicesAsync(TimeSpan searchTimeout)
        {
            // Serializes searches with each other and with the locator rebuild in
            // NetworkAdapterChangedHandler.
            await this.searchLock.WaitAsync();
            try
            {
                this.IsSearching = true;

                // Stored so NetworkAdapterChangedHandler can await this search before rebuilding
                // locators.
                this.searchTask = this.RunSearch(searchTimeout);
                var foundDevices = await this.searchTask;

                this.IsSearching = false;

                return foundDevices;
            }
            finally
            {
                // Released in finally so a failing search does not block later searches or
                // rebuilds.
                this.searchLock.Release();
            }
        }

        /// <summary>
        /// Takes no lock itself; FindDevicesAsync calls it under searchLock. With no locators yet
        /// it first builds them from the current adapter IPs. Results go into a set keyed by USN,
        /// so a device that answers through two adapters counts once.
        /// </summary>
        public async Task<IEnumerable<DiscoveredSsdpDevice>> RunSearch(TimeSpan searchTimeout)
        {
            if (!this.locators.Any()) // If we don't have ssdp locators, do setup.
                this.ResetLocators(networkAdapterManager.GetAdapterIPs());

            var foundDevices = new HashSet<DiscoveredSsdpDevice>(new DiscoveredDeviceUsnComparer());

            // Select is lazy: the searches start when Task.WhenAll enumerates the sequence, and
            // then run at the same time.
            var searchTasks = this.locators.Select(async locator =>
                await locator.SearchAsync(this.deviceType, searchTimeout));

            try
            {
                // A SocketException from any locator ends the await, so no results are kept and
                // this call returns an empty set, while the rebuilt locators serve the next
                // search. Other exception types reach the caller.
                var tasksResults = await Task.WhenAll(searchTasks);
                foreach (var taskResult in tasksResults)
                    foreach (var device in taskResult)
                        foundDevices.Add(device);
            }
            catch (SocketException ex)
            {
                Log.Exception(ex, $"Device search failed. Regenerating locators");
                this.ResetLocators(networkAdapterManager.GetAdapterIPs());
            }

            return foundDevices;
        }

        public async Task<IEnumerable<DiscoveredSsdpDevice>> FindDevicesAsync()
        {
            return await this.FindDevicesAsync(TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Runs one thread-pool task per found device. Each fetches the description, finds the
        /// linked device whose ID equals its serial number and, if that device is legal, sets its
        /// NetworkConnection on the linked DeviceModel itself and adds it to the result list under
        /// a lock, since the tasks run in parallel.
        /// </summary>
        public async Task<List<DeviceModel>> FilterCompatibleNetworkDevices(
            IEnumerable<DiscoveredSsdpDevice> foundDevices,
            IEnumerable<DeviceModel> linkedDevices)
        {
            var updatedDevicesLock = new object();
            var updatedDevices = new List<DeviceModel>();

            Task InitializeDevice(DiscoveredSsdpDevice discoveredDevice)
            {
                async Task Initialize()
                {
                    SsdpRootDevice deviceInfo = null;
                    try
                    {
                        // Only one description request runs at a time, because
                        // ProxySettingsChanged may swap the shared client.
                        await this.deviceInfoClientSemaphore.WaitAsync();
                        try
                        {
                            deviceInfo = await discoveredDevice.GetDeviceInfo(this.deviceInfoClient);
                        }
                        finally
                        {
                            this.deviceInfoClientSemaphore.Release();
                        }

                        var matchingDevice = linkedDevices.FirstOrDefault(
                            device => device.ID == deviceInfo.SerialNumber);
                        // Unlinked or illegal devices are skipped without logging.
                        if (matchingDevice == null || !matchingDevice.IsLegal)
                            return;

                        // Host comes from the description's location, the password from the linked
                        // device, and the certificate from key storage by serial number.
                        var networkInfo = new DeviceNetworkConnection(
                            deviceInfo.Location.Host,
                            matchingDevice.BasicAuthPassword,
                            keyStorage.GetDeviceHTTPSCertificate(deviceInfo.SerialNumber));
                        matchingDevice.NetworkConnection = networkInfo;
                        lock (updatedDevicesLock)
                        {
                            updatedDevices.Add(matchingDevice);
                            Log.Debug($"Successfully initialized network device (Tag {matchingDevice.ID}, IP: {deviceInfo.Location.Host}) ");
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        Log.Exception(ex, $"Failed to initialize network device. Ignoring device.");
                    }
                    catch (HttpException ex) // This will occur if we get back a device that somehow doesn't support webapi.
                    {
                        // deviceInfo is still null when the failure came from GetDeviceInfo
                        // itself.
                        var sn = deviceInfo != null ? deviceInfo.SerialNumber : "Unknown";
                        var host = deviceInfo?.Location?.Host ?? "Unknown";
                        Log.Exception(ex, $"Failed to initialize network device (Tag {sn}, IP: {host}). Ignoring device.");
                    }
                }

                return Task.Run(Initialize);
            }

            await Task.WhenAll(foundDevices.Select(InitializeDevice));

            // Synchronize the heartbeat monitor cache.
            this.heartbeatMonitor.SynchronizeCache(updatedDevices);

            Log.Debug($"Successfully initialized {updatedDevices.Count} network devices");

            return updatedDevices;
        }

        public void HandleDeviceConnectionFailed(string deviceID)
        {
            this.heartbeatMonitor.HandleDeviceConnectionFailed(deviceID);
        }

        /// <summary>
        /// If the stored search faulted, awaiting it rethrows here, and the adapter-change handler
        /// logs it.
        /// </summary>
        private async Task WaitForSearchToCompleteAsync()
        {
            if (searchTask != null)
                await this.searchTask;
        }

        /// <summary>
        /// Stops and disposes every existing locator, then makes one per IP; a null or empty IP is
        /// logged as IPAddress.Any. A locator that cannot start listening is disposed and skipped,
        /// so the list can end up shorter than ips or empty, and an empty list makes the next
        /// RunSearch attempt setup again.
        /// </summary>
        private void ResetLocators(IEnumerable<string> ips)
        {
            if (this.locators.Any())
            {
                foreach (var locator in this.locators)
                {
                    locator.StopListeningForNotifications();
                    locator.Dispose();
                }
                this.locators.Clear();
            }

            foreach (var ip in ips)
            {
                Log.Info($"Adding device locator on {(!string.IsNullOrEmpty(ip) ? ip : "IPAddress.Any")}");
                var locator = new SsdpDeviceLocator(
                    new SsdpCommunicationsServer(
                        new SocketFactory(ip)))
                {
                    // Search for only ECC devices.
                    NotificationFilter = this.deviceType
                };

                try
                {
                    locator.StartListeningForNotifications();
                }
                catch (SocketException ex)
                {
                    Log.Exception(ex, "");
                    locator.Dispose();
                    continue;
                }

                this.locators.Add(locator);
            }
        }

        /// <summary>
        /// Declared async void, so every exception is caught and logged here rather than escaping.
        /// It waits for a running search, rebuilds locators from the event's IPs under searchLock,
        /// and only after releasing the lock runs a DeviceSearchCommand.
        /// </summary>
        private async void NetworkAdapterChangedHandler(object sender, AdaptersChangedEventArgs e)
        {
            try
            {
                if (this.IsSearching)
                    await this.WaitForSearchToCompleteAsync();
                await this.searchLock.WaitAsync();
                try
                {
                    this.ResetLocators(e.AdapterIPs);
                }
                finally
                {
                    this.searchLock.Release();
                }
                await this.relayCommandManager.RunCommandAsync<DeviceSearchCommand>();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, $"Device search failed.");
            }
        }
    }

    /// <summary>
    /// This will allow us to avoid duplicate discoveries
    /// that may emanate from multiple interfaces.
    /// </summary>
    class DiscoveredDeviceUsnComparer
        : IEqualityComparer<DiscoveredSsdpDevice>
    {
        /// <summary>
        /// Equal when both are the same reference or their USN strings match; a null against a
        /// non-null device is unequal.
        /// </summary>
        public bool Equals(DiscoveredSsdpDevice x, DiscoveredSsdpDevice y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.Usn == y.Usn;
        }

        public int GetHashCode(DiscoveredSsdpDevice obj)
        {
            // Hashes only Usn, matching Equals, so devices with the same USN land in the same
            // bucket.
            return obj.Usn.GetHashCode();
        }
    }
}
