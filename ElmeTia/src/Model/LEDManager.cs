using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
	/// <summary>
	/// Sends LED configurations to a device and keeps its LEDConfigHistory: each change is pushed,
	/// and ApplyPreviousConfig returns to the configuration it replaced. An error LED is not
	/// pushed; it shows for ErrorLEDDuration and then reverts to the configuration it interrupted.
	/// A change made meanwhile waits until the error has shown and takes the revert's place.
	/// </summary>
	public class LEDManager : ILEDManager
	{
		private static readonly TimeSpan ErrorLEDDuration = TimeSpan.FromSeconds(3);

		private readonly IDeviceCommandFactory commandFactory;

		public LEDManager(IDeviceCommandFactory commandFactory)
		{
			this.commandFactory = commandFactory;
		}

		public bool SetStatusLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500)
		{
			return SetLED(device, LEDType.Status, mode, color, onTime, offTime);
		}

		public Task<bool> SetStatusLEDAsync(DeviceModel device, LEDMode mode, Color color, int onTime, int offTime)
		{
			return Task.Run(() => SetLED(device, LEDType.Status, mode, color, onTime, offTime));
		}

		public Task<bool> SetLEDAsync(DeviceModel device, LEDType type, LEDMode mode, Color color, int onTime, int offTime)
		{
			return Task.Run(() => SetLED(device, type, mode, color, onTime, offTime));
		}

		public bool SetStatusErrorLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500)
		{
			var history = device.LEDConfigHistory;
			lock (history)
			{
				if (!Send(device, CreateConfig(LEDType.Status, mode, color, onTime, offTime)))
				{
					return false;
				}

				// A revert still pending from an earlier error is superseded by this one and
				// keeps its PostErrorConfig.
				Task revertTask = null;
				revertTask = new Task(() => RevertErrorLED(device, revertTask));
				history.ErrorLEDRevertTask = revertTask;
				history.StartErrorLEDRevertTask();
			}
			return true;
		}

		public bool CanApplyPreviousConfig(DeviceModel device)
		{
			return !device.LEDConfigHistory.IsEmpty;
		}

		public bool ApplyPreviousConfig(DeviceModel device)
		{
			var history = device.LEDConfigHistory;
			history.WaitForErrorLEDToFinish();
			lock (history)
			{
				if (history.IsEmpty)
				{
					return false;
				}
				return Send(device, history.Pop());
			}
		}

		public Task<bool> ApplyPreviousConfigAsync(DeviceModel device)
		{
			return Task.Run(() => ApplyPreviousConfig(device));
		}

		/// <summary>
		/// The configuration is pushed only once the device has taken it.
		/// </summary>
		private bool SetLED(DeviceModel device, LEDType type, LEDMode mode, Color color, int onTime, int offTime)
		{
			var history = device.LEDConfigHistory;
			history.WaitForErrorLEDToFinish();
			var config = CreateConfig(type, mode, color, onTime, offTime);
			lock (history)
			{
				if (!Send(device, config))
				{
					return false;
				}
				history.Push(config);
			}
			return true;
		}

		private void RevertErrorLED(DeviceModel device, Task revertTask)
		{
			Thread.Sleep(ErrorLEDDuration);
			var history = device.LEDConfigHistory;
			lock (history)
			{
				// Nothing to do when a later error took over or a later change cleared the config.
				if (history.ErrorLEDRevertTask != revertTask || history.PostErrorConfig == null)
				{
					return;
				}
				Send(device, history.PostErrorConfig);
				history.PostErrorConfig = null;
			}
		}

		private static LEDConfigData CreateConfig(LEDType type, LEDMode mode, Color color, int onTime, int offTime)
		{
			return new LEDConfigData(type, new LEDState
			{
				Mode = mode,
				OnTime = onTime,
				OffTime = offTime,
				Red = color.R,
				Green = color.G,
				Blue = color.B
			});
		}

		private bool Send(DeviceModel device, LEDConfigData config)
		{
			try
			{
				commandFactory.MakeUpdateLeds(device, config).Execute();
				return true;
			}
			catch (Exception e)
			{
				Log.Exception(e, $"Failed to set the LEDs of device (Tag {device.ID})");
				return false;
			}
		}
	}
}
