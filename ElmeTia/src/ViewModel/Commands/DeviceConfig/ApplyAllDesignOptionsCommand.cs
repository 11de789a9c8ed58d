/*
 * Applies one pair of auto-delete settings to each device in the device manager. The pull setting
 * is a local field and is set first, with no device call. The power setting needs a behaviour
 * update sent to each device whose value differs, all under one wait cursor. Devices whose update
 * throws HttpException get the wanted value stored as a queued value and are listed by tag in the
 * closing notice. All devices are then written to the database and success is reported, even when
 * some devices failed.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using DraneZa;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Command for applying device auto-delete values to all devices.
	/// </summary>
	public class ApplyAllDesignOptionsCommand : CallbackRelayCommand<DesignOptionsValues>
	{
		private readonly IDeviceManager deviceManager;
		private readonly IDeviceCommandFactory commandFactory;
		private readonly IWaitCursorFactory waitCursorFactory;

		public ApplyAllDesignOptionsCommand(IDeviceManager deviceManager, IDeviceCommandFactory commandFactory, IWaitCursorFactory waitCursorFactory)
		{
			this.deviceManager = deviceManager;
			this.commandFactory = commandFactory;
			this.waitCursorFactory = waitCursorFactory;

			execute = Apply;
		}

		private void Apply(DesignOptionsValues values)
		{
			// Only an explicit No stops the command before any device changes; any other result
			// goes on with the update.
			if (MessageBox.ShowConfirmation(ResManager.GetString(StrKeys.IDS_APPLY_AUTO_DELETE_CONFIRMATION),
				ResManager.GetString(StrKeys.IDS_APPLY_TO_ALL)) == MessageBoxResult.No)
			{
				return;
			}

			var failedToApply = new List<DeviceModel>();

			foreach (DeviceModel device in deviceManager.Devices)
			{
				if (device.AutoDeletionOnPull != values.AutoDeleteOnPull)
				{
					device.AutoDeletionOnPull = values.AutoDeleteOnPull;
					Log.Info($"Set Auto-Delete on Pull to {device.AutoDeletionOnPull} for device (Tag # {device.ID})");
				}
			}

			using (waitCursorFactory.CreateWaitCursor())
			{
				foreach (DeviceModel device in deviceManager.Devices)
				{
					if (device.AutoDeletionEnabled != values.AutoDeleteOnPower)
					{
						try
						{
							BehaviourConfigData data = new BehaviourConfigData
							{
								clearStorageOnPower = values.AutoDeleteOnPower
							};
							commandFactory.MakeUpdateBehaviour(device, data).Execute(true);

							// This is set only after the update call returns without throwing, so
							// a failed device keeps its old value here.
							device.AutoDeletionEnabled = values.AutoDeleteOnPower;
							Log.Info($"Set Auto-Delete on Power to {device.AutoDeletionEnabled} for device (Tag {device.ID})");
						}
						catch (HttpException e)
						{
							Log.Exception(e);
							// Only HttpException is caught here. The loop then moves on to the
							// next device, so one failure does not stop the rest.
							failedToApply.Add(device);

						}
					}
				}
			}

			foreach (DeviceModel device in failedToApply)
			{
				// Failed devices keep their old AutoDeletionEnabled but record the wanted value as
				// queued before all devices are written to the database.
				device.QueuedAutoDeletionEnabledValue = values.AutoDeleteOnPower;
			}

			ShowApplyToAllMessage(failedToApply);
			deviceManager.WriteDevicesToDB();
			NotifyCommandCompleted(true);
		}

		private void ShowApplyToAllMessage(IList<DeviceModel> failedToApply)
		{
			if (failedToApply.Any())
			{
				string message = ResManager.GetString(StrKeys.IDS_APPLY_ALL_AUTO_DELETE_WARNING);

				// Each tag but the last gets a trailing comma and space. For example, failures on
				// tags 3 and 7 append "Tag 3, Tag 7" to the warning text.
				for (int i = 0; i < failedToApply.Count(); ++i)
				{
					if (i == failedToApply.Count() - 1)
					{
						message += "Tag " + failedToApply[i].ID;
					}
					else
					{
						message += "Tag " + failedToApply[i].ID + ", ";
					}
				}
				MessageBox.ShowNotification(message, ResManager.GetString(StrKeys.IDS_APPLY_TO_ALL));
			}
			else
			{
				MessageBox.ShowNotification(ResManager.GetString(StrKeys.IDS_SUCCESS_AUTO_DELETE_APPLY_ALL),
					ResManager.GetString(StrKeys.IDS_APPLY_TO_ALL));
			}
		}
	}
}
