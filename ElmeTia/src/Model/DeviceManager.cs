/*
 * Keeps an in-memory list of configured devices, seeded from the database, and a list of
 * unconfigured serial devices, both exposed as WPF collection views. A search marks every known
 * device as Searching, re-probes the serial ports, finds and filters network devices, initializes
 * each match, and marks whatever is still Searching as Disconnected. searchLock lets only one
 * search, reset or removal run at a time, and searchTask lets event handlers wait for the current
 * search before touching the list. Serial port events are handled from construction on, but
 * network discovery callbacks are attached only after the first InitDevicesAsync completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Rssdp;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Data;
using Ixsara.Collections;
using ElmeTia;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.Model.Security;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.Product;
using ElmeTia.Model.SFTP;
using System.Collections.Concurrent;
using System.Diagnostics;
using DraneZa;

namespace ElmeTia.Model {
	/// <summary>
	/// Manages the list of Embroidery Connect enabled devices.
	/// </summary>
    public sealed class DeviceManager : IDeviceManager {
		private readonly IApplicationSettingsProvider appSettings;
		private readonly INetworkDeviceFinder networkFinder;
        private readonly INetworkAdapterManager adapterManager;
		private readonly ISerialDeviceFinder serialFinder;
		private readonly IDatabase database;
		private readonly IDeviceCommandFactory commandFactory;
        private readonly IConnectionFactory connectionFactory;
		private readonly ILEDManager ledManager;
		private readonly ISFTPManager sftpManager;
		private readonly IDeviceVersionCompatibility versionCompat;
		private readonly IKeyStorage keyStorage;

		/// <summary>
		/// Each collection has its own lock object. The same objects are registered with
		/// BindingOperations, so bound views take them while reading.
		/// </summary>
		private readonly object unconfiguredDevicesLock = new();
		private readonly object devicesLock = new();
		/// <summary>
		/// This is a semaphore with a count of 1 rather than a lock statement, because its holders
		/// await inside the guarded region.
		/// </summary>
		private readonly SemaphoreSlim searchLock = new(1, 1);

		/// <summary>
		/// Holds the most recently started search and is null before the first one. Handlers await
		/// it so they never act on a half-rebuilt list.
		/// </summary>
		private Task searchTask;
		private readonly ObservableCollection<DeviceModel> devices;
		private readonly ObservableCollection<UnconfiguredDeviceData> unconfiguredDevices;
        private readonly CollectionViewSource devicesViewSource;
        private readonly CollectionViewSource unconfiguredDevicesViewSource;

		public IEnumerable<DeviceModel> Devices {
			get {
				lock (devicesLock) {
					// The wrapper is built under the lock but reads through to the live
					// collection, so enumerating it later is not guarded.
					return new ReadOnlyCollection<DeviceModel>(devices);
				}
			}
		}

        /// <summary>
		/// Gets the view of the list of devices connected to this computer.
		/// </summary>
        public ICollectionView DevicesView { get; }
        public ICollectionView UnconfiguredDevicesView { get; }

		/// <summary>
		/// Gets a value indicating whether this manager is currently searching for devices.
		/// </summary>
		public bool IsSearching { get; private set; }


		/// <summary>
		/// Concurrent dictionary mapping device id to lock objects.
		/// </summary>
		public ConcurrentDictionary<string, object> DeviceLocks { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceManager"/> class.
		/// </summary>
		public DeviceManager(IDatabase database, INetworkDeviceFinder networkFinder, ISerialDeviceFinder serialFinder,
			IDeviceCommandFactory commandFactory, IConnectionFactory connectionFactory, ILEDManager ledManager,
			ISFTPManager sftpManager, INetworkAdapterManager adapterManager, IDeviceVersionCompatibility versionCompat,
			IKeyStorage keyStorage, IApplicationSettingsProvider appSettings) {
			this.database = database;
			this.networkFinder = networkFinder;
			this.serialFinder = serialFinder;
			this.commandFactory = commandFactory;
            this.connectionFactory = connectionFactory;
			this.ledManager = ledManager;
			this.sftpManager = sftpManager;
            this.adapterManager = adapterManager;
            this.versionCompat = versionCompat;
			this.keyStorage = keyStorage;
			this.appSettings = appSettings;
			DeviceLocks = new ConcurrentDictionary<string, object>();

			devices = new ObservableCollection<DeviceModel>();
            unconfiguredDevices = new ObservableCollection<UnconfiguredDeviceData>();
			searchTask = null;
			IsSearching = false;

			devicesViewSource = new CollectionViewSource() { Source = devices };
			unconfiguredDevicesViewSource = new CollectionViewSource() { Source = unconfiguredDevices };
			UnconfiguredDevicesView = unconfiguredDevicesViewSource.View;
			DevicesView = devicesViewSource.View;

			// The constructor subscribes to serial events immediately, while network callbacks
			// wait for InitDevicesAsync.
			serialFinder.DevicePortChanged += SerialDeviceChangeHandler;

			// This lets views bound to the collections accept changes made on worker threads,
			// locking the given object when they read.
			BindingOperations.EnableCollectionSynchronization(devices, devicesLock);
            BindingOperations.EnableCollectionSynchronization(unconfiguredDevices, unconfiguredDevicesLock);
        }

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose() {
			searchLock.Dispose();
			// Clearing the callbacks stops discovery events from reaching this instance after
			// disposal.
			networkFinder.DeviceAvailableCallback = null;
			networkFinder.DeviceUnavailableCallback = null;
            serialFinder.DevicePortChanged -= SerialDeviceChangeHandler;
        }

		/// <summary>
		/// Initializes the list of EmbroideryConnect devices.
		/// </summary>
		public async Task InitDevicesAsync() {
			// The semaphore is taken before searchTask is awaited and replaced, so no second
			// search can start between those two steps.
			await searchLock.WaitAsync();

			try {
				await WaitForSearchToCompleteAsync();
				searchTask = UpdateDeviceListAsync();
				await searchTask;
			} finally {
				searchLock.Release();
			}

			// The network callbacks are attached only after the first full search, so discovery
			// events before that point are not handled here.
			networkFinder.DeviceAvailableCallback = DeviceDiscoveredHandler;
			networkFinder.DeviceUnavailableCallback = DeviceLostHandler;
		}

		/// <summary>
		/// Resets the device list by first flushing the existing list to disk
		/// and then starting a new search task.
		/// </summary>
		public async Task ResetDeviceListAsync() {
			await searchLock.WaitAsync();

			try {
				await WaitForSearchToCompleteAsync();
				// In-memory changes are written first, so the database matches the list the rebuild
				// works on.
				WriteDevicesToDB();
				searchTask = UpdateDeviceListAsync();
				await searchTask;
			} finally {
				searchLock.Release();
			}
		}

		public DeviceModel GetDevice(string id) {
			lock (devicesLock) {
				// Returns null when no device has this ID, and returns the first one if several
				// share it.
				return devices.FirstOrDefault((device) => device.ID == id);
			}
		}

		public void WriteDevicesToDB() {
			lock(devicesLock) {
				// The whole in-memory list is written. The logged count is whatever the database
				// call reports.
				int deviceEntriesChanged = database.InsertOrUpdateDevices(devices);
				Log.Info($"Updated {deviceEntriesChanged} database entries.");
			}
		}

		/// <summary>
		/// Gets a task that removes the specified device from the list
		/// and queues up serial reset.
		/// </summary>
		/// <param name="device">Device.</param>
		public async Task<bool> RemoveDeviceAsync(DeviceModel device) {
			await searchLock.WaitAsync();

			try {
				await WaitForSearchToCompleteAsync();

				lock (devicesLock) {
					// The device is removed from the database first and then from the list. If the
					// database delete succeeds but the list does not contain the device, the
					// method returns false and the database row stays deleted.
					if (database.RemoveDevice(device) == 0) {
						Log.Error($"Device (Tag {device.ID}) not removed from database");
						return false;
					}

					if (!devices.Remove(device)) {
						// Somehow we were able to pull this out of the database but now we can't find it?
						Log.Error($"Device (Tag {device.ID}) not removed from database");
						return false;
					}
				}

				// GetDevice no longer finds the removed ID, so a device that is still plugged in
				// comes back as an unconfigured entry.
				await ResetSerialDeviceListAsync();
			} finally {
				searchLock.Release();
			}

            return true;
		}

        /// <summary>
        /// Replaces the device.
        /// </summary>
        /// <param name="oldDevice">Device to replace.</param>
        /// <param name="newDevice">Replacement device.</param>
        public void ReplaceDevice(DeviceModel oldDevice, DeviceModel newDevice) {
            lock(devicesLock) {
				// Precondition: oldDevice must be in the list. Otherwise IndexOf returns -1 and
				// the indexer assignment throws ArgumentOutOfRangeException.
				int index = devices.IndexOf(oldDevice);
				devices[index] = newDevice;
			}
            database.InsertOrUpdateDevice(newDevice);
        }

        /// <summary>
		/// Adds the device.
		/// </summary>
		/// <param name="device">Device.</param>
        public void AddDevice(DeviceModel device) {
            lock(unconfiguredDevicesLock) {
                // A device that becomes configured has its pending unconfigured entry with the
                // same ID dropped, so it does not appear in both lists.
                UnconfiguredDeviceData discoveredMatch = unconfiguredDevices.FirstOrDefault((udd) => udd.DeviceID == device.ID);
                if (discoveredMatch != null) {
                    unconfiguredDevices.Remove(discoveredMatch);
                }
            }
            lock(devicesLock) {
                devices.Add(device);
            }
            database.InsertOrUpdateDevice(device);
        }

        public async Task ResetSerialDeviceListAsync() {
            lock (unconfiguredDevicesLock) {
				// The unconfigured list is rebuilt from scratch, so entries for unplugged ports
				// disappear.
				unconfiguredDevices.Clear();
            }

			var ports = serialFinder.ConnectedDevicePorts;

			try {
				// Select is lazy, so WhenAll enumerates it and starts one initialization per port,
				// all running concurrently.
				var tasks = ports.Select((portName) => InitSerialConnectionAsync(portName));
				await Task.WhenAll(tasks);
			} catch (LicensingException e) {
				Log.Exception(e, "");
			}
        }

		public async Task WaitForSearchToCompleteAsync() {
			// Returns at once before the first search. Otherwise it waits for the search and
			// rethrows any exception the search ended with.
			if (searchTask != null) {
				await searchTask;
			}
		}

        /// <summary>
		/// Tasks to initialize a new device connection.
		/// </summary>
		/// <returns>Async task.</returns>
		/// <param name="device">Device.</param>
		public async Task InitializeAsync(DeviceModel device) {
			// Immediately turn this LED on since it triggers the colors for all
			// device LEDs and the subsequent calls will just turn off the network and manual modes
			await ledManager.SetStatusLEDAsync(device, LEDMode.on, LEDColors.Green, 0, 0);

            // These four requests run concurrently after the LED call has finished, and the method
            // fails if any one of them fails.
            var initDeviceTasks = new Task[] {
				GetInfoAsync(device),
				RegisterListenerAsync(device),
				SetDeviceTimeAsync(device),
				UpdateStorageUsedAsync(device)
			};

			await Task.WhenAll(initDeviceTasks);
		}


		/// <summary>
		/// Updates the list of devices connected to this computer.
		/// </summary>
		private async Task UpdateDeviceListAsync() {
			IsSearching = true;
            var dbDevices = database.ReadDevices();

			// Load the list of devices from the database the first time
			lock (devicesLock) {
				// Database rows are loaded only into an empty list. Later searches therefore keep
				// the existing objects and their state instead of adding duplicates.
				if (!devices.Any()) {
					devices.AddRange(dbDevices);
				}

                foreach (var device in devices) {
                    device.NetworkStatus = MachineConnectionNetworkStatus.Searching;
                }
			}

			await ResetSerialDeviceListAsync();
			IEnumerable<DiscoveredSsdpDevice> foundDevices = await networkFinder.FindDevicesAsync();
			// Found devices are filtered against a snapshot of the list, and each compatible
			// device is initialized on the thread pool.
			var initTasks = (await networkFinder.FilterCompatibleNetworkDevices(foundDevices, Devices.ToList())).Select((foundDevice) => Task.Run(async () => {
				// Connect to the device.
				try {
					// The firmware version is captured before InitializeAsync, because
					// GetInfoAsync overwrites it with the version the device reports.
					string oldFirmwareVersion = foundDevice.FirmwareVersion;
					await InitializeAsync(foundDevice);
					await HandleDiscoveredDeviceTasks(foundDevice, oldFirmwareVersion, foundDevice.FirmwareVersion);
					database.InsertOrUpdateDevice(foundDevice);
				} catch (Exception e) {
					// Ignore this device if initialization fails.
					Log.Exception(e, "Failure during device initialization");
				}
			}));

			// This never throws, because each initialization catches its own exceptions.
			await Task.WhenAll(initTasks);

			// Mark any remaining devices as Disconnected
			lock (devicesLock) {
				foreach (var device in devices) {
					if (device.NetworkStatus == MachineConnectionNetworkStatus.Searching) {
						// Any device still marked Searching once every initialization has finished
						// was not reached by this search.
						device.NetworkStatus = MachineConnectionNetworkStatus.Disconnected;
					}
				}
			}

			IsSearching = false;
		}

        private async Task InitSerialConnectionAsync(string portName) {
            var serialConnection = connectionFactory.CreateSerialConnection(portName);
			// The number of initialization attempts comes from application settings.
			GetInfoData deviceInfo = await serialConnection.InitializeAsync(commandFactory, appSettings.SerialInitAttempts);

            var existingDevice = GetDevice(deviceInfo.deviceId);

            if (existingDevice != null) {
                // A known device gets an encrypted serial session, its reported firmware version
                // and the new connection. The old version is kept so both handlers can compare it
                // with the new one.
                serialConnection.StartEncryptedSession(commandFactory, deviceInfo.deviceId);

                string oldFirmwareVersion = existingDevice.FirmwareVersion;

                existingDevice.IsLegal = true;
                existingDevice.FirmwareVersion = deviceInfo.fwVersion;
                existingDevice.SerialConnection = serialConnection;

				versionCompat.HandleSerialDeviceInserted(existingDevice, oldFirmwareVersion, deviceInfo.fwVersion);

				await HandleDiscoveredDeviceTasks(existingDevice, oldFirmwareVersion, deviceInfo.fwVersion);

				lock (unconfiguredDevicesLock) {
					// Any unconfigured entry left over for this ID is dropped now that the device
					// is matched.
					UnconfiguredDeviceData discoveredMatch = unconfiguredDevices.FirstOrDefault((data) => data.DeviceID == deviceInfo.deviceId);
					if (discoveredMatch != null) {
						unconfiguredDevices.Remove(discoveredMatch);
					}
				}

                Log.Info("Serial device (Tag " + deviceInfo.deviceId + ") found at port " + portName);
            }
			else {
				lock (unconfiguredDevicesLock) {
					// An ID not in the device list becomes an unconfigured entry. Its firmware
					// variant is derived from the reported flash chip and security level.
					unconfiguredDevices.Add(new UnconfiguredDeviceData(deviceInfo.deviceId, portName, deviceInfo.fwVersion, UnconfiguredDeviceData.DetermineFirmwareVariant(deviceInfo.flashChip, deviceInfo.securityLevel)));
				}
			}
        }

        private async void SerialDeviceChangeHandler(object sender, DevicePortChangedArgs e) {
			if (e.EventType == PortChangedEventType.Insertion) {
				foreach (string portName in e.SerialPorts) {
					// Each port is tried separately, so one failing port shows an error without
					// stopping the remaining ports.
					try {
						await InitSerialConnectionAsync(portName);
					} catch (Exception exc) {
						Log.Exception(exc, "Failed to initialize serial connection (" + portName + ")");
						MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_SERIAL_FAILED_TO_INITIALIZE, exc.Message));
					}
				}
			} else if (e.EventType == PortChangedEventType.Removal) {
				foreach (string changedPortName in e.SerialPorts) {
                    lock (devicesLock) {
						// A removed port is matched by COM port name against the configured
						// devices first. Only if none matches is the unconfigured list checked.
						DeviceModel device = devices.FirstOrDefault((d) => d.SerialConnection != null && d.SerialConnection.COMPort == changedPortName);

						if (device != null) {
							device.SerialConnection = null;
							Log.Info("Serial device (Tag " + device.ID + ") removed from port " + changedPortName);
						} else {
							// unconfiguredDevicesLock is taken while devicesLock is held. Any code
							// that nests these locks needs the same order to avoid deadlock.
							lock (unconfiguredDevicesLock) {
								var unconfiguredDevice = unconfiguredDevices.FirstOrDefault((udd) => udd.COMPort == changedPortName);

								if (!(unconfiguredDevice is null)) {
									unconfiguredDevices.Remove(unconfiguredDevice);
								} else {
									Log.Error("Received removal event for untracked device (" + changedPortName + ")");
								}
							}
						}
					}
				}
            }
		}
			
		private async void DeviceDiscoveredHandler(DeviceDiscoveredEventArgs e) {
			await WaitForSearchToCompleteAsync();

			DeviceModel existingDevice = GetDevice(e.DeviceID);
			// Only known devices with IsLegal set are handled, and only when they have no network
			// connection or their address has changed. A repeated announcement from the same
			// address is ignored.
			if (existingDevice != null && existingDevice.IsLegal &&
				(existingDevice.NetworkConnection == null || existingDevice.NetworkConnection.IPAddress != e.IPAddress)) {

				try {
					string oldFirmwareVersion = existingDevice.FirmwareVersion;

					// The connection uses the device's stored password and the HTTPS certificate
					// held in key storage for this ID.
					existingDevice.NetworkConnection = new DeviceNetworkConnection(e.IPAddress, existingDevice.BasicAuthPassword, keyStorage.GetDeviceHTTPSCertificate(e.DeviceID));
					await InitializeAsync(existingDevice);

					await HandleDiscoveredDeviceTasks(existingDevice, oldFirmwareVersion, existingDevice.FirmwareVersion);

					database.InsertOrUpdateDevice(existingDevice);
					Log.Debug("Found " + e.DeviceID + " at " + e.IPAddress);
				} catch (Exception exc) {
					// The finder is told the connection failed. NetworkConnection keeps the new
					// value assigned above.
					networkFinder.HandleDeviceConnectionFailed(e.DeviceID);

					Log.Exception(exc, "Failed to initialize newly discovered device (Tag " + e.DeviceID + ")");
				}
			}
		}

		private Task UpdateStorageUsedAsync(DeviceModel device) {
			return Task.Run(() => {
				// The SFTP call runs on the thread pool, so it does not block the other
				// initialization requests.
				return sftpManager.UpdateStorageUsed(device);
			});
		}

		private async Task GetInfoAsync(DeviceModel device) {
			var response = await commandFactory.MakeGetInfo(device.NetworkConnection).ExecuteAsync<GetInfoData>();
			device.FirmwareVersion = response.Body.fwVersion;
		}

		private async Task SetDeviceTimeAsync(DeviceModel device) {
			await commandFactory.MakeUpdateTime(device).ExecuteAsync();
		}

		private async Task RegisterListenerAsync(DeviceModel device) {
            // The listener is registered with the local adapter address chosen for this device.
            var registerAddr = adapterManager.GetBestAdapterIPForDevice(device);
			await commandFactory.MakeRegisterListener(device, registerAddr).ExecuteAsync();
		}

		private async void DeviceLostHandler(DeviceLostEventArgs e) {
			await WaitForSearchToCompleteAsync();
			Log.Info("Device (Tag " + e.DeviceID + ") no longer has a connection to this computer.");
			// An ID that is not in the list is ignored.
			GetDevice(e.DeviceID)?.SetOffline();
		}

		private async Task HandleDiscoveredDeviceTasks(DeviceModel device, string oldFirmwareVersion, string newFirmwareVersion) {
			// Firmware update status is handled before queued settings are sent to the device.
			versionCompat.HandleFirmwareUpdateStatus(device, oldFirmwareVersion, newFirmwareVersion);

			await HandleQueuedPropertyChanges(device);
		}

		/// <summary>
		/// If any settings were changed while the device was offline, update it now
		/// </summary>
		private async Task<bool> HandleQueuedPropertyChanges(DeviceModel device) {
			// A null value means no change is queued.
			if (device.QueuedAutoDeletionEnabledValue != null) {
				try {

					BehaviourConfigData data = new BehaviourConfigData {
						clearStorageOnPower = (bool)device.QueuedAutoDeletionEnabledValue
					};
					await commandFactory.MakeUpdateBehaviour(device, data).ExecuteAsync();
					// Local state is changed and the queue cleared only after the device accepts
					// the update. After an HttpException the value stays queued, so the next
					// discovery tries again. Other exceptions propagate.
					device.AutoDeletionEnabled = (bool)device.QueuedAutoDeletionEnabledValue;
					device.QueuedAutoDeletionEnabledValue = null;
					Log.Info("Applied queued auto-delete on power update to device (Tag " + device.ID + ")");
					return true;
				} catch (HttpException httpException) {
					Log.Exception(httpException, "Failed to apply queued auto-delete on power update");
					MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_FAILED_AUTO_DELETE_APPLY_ALL, device.ID, device.AutoDeletionEnabled));
				}
			}

			return false;
		}
    }
}
