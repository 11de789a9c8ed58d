/*
 * Applies the auto-delete settings for a single device. When the power setting differs, it is
 * first sent to the device as a behaviour update under a wait cursor. A failure there shows the
 * error and reports failure before anything else changes. Only after that does the local pull
 * setting change, and the device is then inserted or updated in the database.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using DraneZa;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Command for applying a device's options in its own details flyout.
	/// </summary>
	public class ApplyDesignOptionsCommand : CallbackRelayCommand<DesignOptionsValues>
	{
		private readonly IDatabase database;
		private readonly IDeviceCommandFactory commandFactory;
		private readonly IWaitCursorFactory waitCursorFactory;

		public ApplyDesignOptionsCommand(IDatabase database, IDeviceCommandFactory commandFactory, IWaitCursorFactory waitCursorFactory)
		{
			this.database = database;
			this.commandFactory = commandFactory;
			this.waitCursorFactory = waitCursorFactory;

			execute = Apply;
		}

		private void Apply(DesignOptionsValues values)
		{
			DeviceModel device = values.DeviceVM.Model;

			if (values.AutoDeleteOnPower != device.AutoDeletionEnabled)
			{
				using (waitCursorFactory.CreateWaitCursor())
				{
					try
					{
						BehaviourConfigData data = new BehaviourConfigData
						{
							clearStorageOnPower = values.AutoDeleteOnPower
						};
						commandFactory.MakeUpdateBehaviour(device, data).Execute(true);

						// This is set only once the update call returns without throwing, keeping
						// the model in step with the device.
						device.AutoDeletionEnabled = values.AutoDeleteOnPower;
						Log.Info($"Set Auto-Delete on Power to {device.AutoDeletionEnabled} for device (Tag {device.ID})");
					}
					catch (HttpException e)
					{
						Log.Exception(e);
						MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED, e.Message));
						NotifyCommandCompleted(false);
						// Returning here skips the pull setting and the database write, so nothing
						// from this run is saved.
						return;
					}
				}
			}

			if (device.AutoDeletionOnPull != values.AutoDeleteOnPull)
			{
				device.AutoDeletionOnPull = values.AutoDeleteOnPull;
				Log.Info($"Set Auto-Delete on Pull to {device.AutoDeletionOnPull} for device (Tag {device.ID})");
			}

			database.InsertOrUpdateDevice(device);
			NotifyCommandCompleted(true);
		}
	}
}
