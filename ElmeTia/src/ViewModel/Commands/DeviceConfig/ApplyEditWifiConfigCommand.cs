/*
 * Writes the edited network name and security type onto the device's model. When the manager holds
 * a device with the same ID, that entry is replaced with the model. The change is logged, and a
 * device search is started before success is reported.
 */
using ElmeTia.Logging;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Command for applying the edits to a device's network configuration file.
	/// </summary>
	public class ApplyEditWifiConfigCommand : CallbackRelayCommand<DeviceWifiConfigValues>
	{
		private readonly IDeviceManager deviceManager;
		private readonly IRelayCommandManager relayCommandManager;

		public ApplyEditWifiConfigCommand(IDeviceManager deviceManager, IRelayCommandManager relayCommandManager)
		{
			this.deviceManager = deviceManager;
			this.relayCommandManager = relayCommandManager;

			execute = Apply;
		}

		private void Apply(DeviceWifiConfigValues values)
		{
			values.DeviceVM.Model.NetworkSSID = values.NetworkSSID;
			values.DeviceVM.Model.SecurityType = values.SecurityType;

			DeviceModel device = deviceManager.GetDevice(values.DeviceVM.ID);
			if (device != null)
			{
				deviceManager.ReplaceDevice(device, values.DeviceVM.Model);
			}

			Log.Info($"Applied edit network config for device (Tag {values.DeviceVM.Model.ID}):" +
					$"\nNetwork SSID: {values.DeviceVM.Model.NetworkSSID}\n" +
					$"Security Type: {values.DeviceVM.Model.SecurityType}\n");

			// The search is started through RunCommandAsync and not awaited here, so completion is
			// reported without waiting for it.
			relayCommandManager.RunCommandAsync<DeviceSearchCommand>();
			NotifyCommandCompleted(true);
		}
	}
}
