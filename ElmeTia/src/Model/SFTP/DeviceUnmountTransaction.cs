/*
 * Reference-counts unmounts per device ID through static dictionaries shared by all instances. The
 * first transaction for an ID waits out any pending remount interval, then sends an unmount, turns
 * the status LED yellow and starts a MountInterval delay; later ones only add to the count. The
 * Dispose that brings the count to zero waits for that delay, then sends a remount and restores
 * the previous LED configuration. It also records a RemountInterval delay that the next first
 * unmount waits on. Each constructed instance needs exactly one Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model.SFTP
{
	public class DeviceUnmountTransaction : IDisposable
	{
		private class MountRefCount
		{
			public object Lock { get; } = new object();


			public int RefCount { get; set; }
		}

		/// <summary>
		/// One entry per device ID; entries are added and never removed.
		/// </summary>
		private static readonly ConcurrentDictionary<string, MountRefCount> deviceMountLocks = new ConcurrentDictionary<string, MountRefCount>();

		private static readonly ConcurrentDictionary<string, Task> RemountToMountIntervalTimers = new ConcurrentDictionary<string, Task>();

		private readonly IDeviceCommandFactory commandFactory;

		private readonly DeviceModel device;

		private readonly MountRefCount deviceRefData;

		private readonly ILEDManager ledManager;

		private readonly IApplicationSettingsProvider settingsProvider;

		private readonly Task mountIntervalTimer;

		public DeviceUnmountTransaction(DeviceModel device, IApplicationSettingsProvider settingsProvider, IDeviceCommandFactory commandFactory, ILEDManager ledManager)
		{
			this.device = device;
			this.commandFactory = commandFactory;
			this.ledManager = ledManager;
			this.settingsProvider = settingsProvider;
			// GetOrAdd gives every transaction for the same ID the same lock and counter.
			deviceRefData = deviceMountLocks.GetOrAdd(device.ID, (string _) => new MountRefCount());
			try
			{
				lock (deviceRefData.Lock)
				{
					if (deviceRefData.RefCount == 0)
					{
						if (RemountToMountIntervalTimers.TryGetValue(device.ID, out var value))
						{
							// This blocks while holding the lock until RemountInterval has passed
							// since the last remount.
							value.Wait();
						}
						commandFactory.MakeUnmount(device).Execute();
						ledManager.SetStatusLED(device, LEDMode.on, LEDColors.Yellow);
						// Only the instance that unmounts gets a timer. For example, A is created
						// (count 1, timer set), then B (count 2, no timer), then A is disposed
						// (count 1). When B is disposed the count reaches 0, and B's null timer
						// means no wait.
						mountIntervalTimer = Task.Delay(settingsProvider.MountInterval);
					}
					deviceRefData.RefCount++;
				}
			}
			catch (HttpException ex) when (ex.StatusCode == HttpStatusCode.InternalServerError)
			{
				// The tolerated failure still counts, so the matching Dispose brings the count
				// back to zero.
				lock (deviceRefData.Lock) deviceRefData.RefCount++;
			}
		}

		public void Dispose()
		{
			try
			{
				lock (deviceRefData.Lock)
				{
					deviceRefData.RefCount--;
					if (deviceRefData.RefCount == 0)
					{
						// This keeps at least MountInterval between unmount and remount whenever
						// this instance started the timer.
						mountIntervalTimer?.Wait();
						commandFactory.MakeRemount(device).Execute();
						ledManager.ApplyPreviousConfig(device);
						int remountDelayMs = settingsProvider.RemountInterval;
						// Both the add and update paths store a new delay started now, replacing
						// any earlier one.
						RemountToMountIntervalTimers.AddOrUpdate(device.ID, (string _) => Task.Delay(remountDelayMs), (string _1, Task _2) => Task.Delay(remountDelayMs));
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged, not thrown; the count has already been decremented by then.
				Log.Exception(ex, "Failed to remount device (Tag " + device.ID + ")");
			}
		}
	}
}
