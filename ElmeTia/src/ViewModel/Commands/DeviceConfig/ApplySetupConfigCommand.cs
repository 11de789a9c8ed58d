/*
 * Copies the network and configuration values gathered by the setup wizard onto the device's
 * model. It then adds the device to the device manager, logs the settings and starts a device
 * search without waiting for it.
 */
using ElmeTia.Logging;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Applies new device's configuration file in the device setup wizard.
	/// </summary>
	public class ApplySetupConfigCommand : RelayCommand<SetupConfigValues>
	{
		private readonly IDeviceManager deviceManager;
		private readonly IRelayCommandManager relayCommandManager;

		public ApplySetupConfigCommand(IDeviceManager deviceManager, IRelayCommandManager relayCommandManager)
		{
			this.deviceManager = deviceManager;
			this.relayCommandManager = relayCommandManager;
		
			execute = Apply;
		}

		/// <summary>
		/// This command derives from RelayCommand and, unlike the other apply commands here, never
		/// calls NotifyCommandCompleted.
		/// </summary>
		private void Apply(SetupConfigValues values)
		{
			DeviceModel device = values.DeviceVM.Model;

			device.NetworkSSID = values.NetworkSSID;
			device.SecurityType = values.SecurityType;
			device.Name = values.DeviceName;
			device.OutputFileType = values.OutputFileType.Clone();
			device.RotateDesign = values.RotateDesign;
			device.OutputFolder = values.OutputFolder;
			device.MachineBrand = values.MachineBrand;
			device.MachineModel = values.MachineModel;
			device.HeadsCount = values.HeadsCount;
			device.NeedlesCount = values.NeedlesCount;

			// The device is added rather than passed to ReplaceDevice as the edit commands do.
			deviceManager.AddDevice(device);

			Log.Info($"Applied setup config for device (Tag {device.ID}):\n" +
					$"Device tag: {device.Name}\n" +
					$"Output file type: {device.OutputFileType.Description}\n" +
					$"Rotate design: {device.RotateDesign}\n" +
					$"Output folder: {device.OutputFolder}\n" +
					$"Machine Model: {device.MachineModel}\n" +
					$"Machine Brand: {device.MachineBrand}\n" +
					$"Machine Heads Count: {device.HeadsCount}\n" +
					$"Machine Needles Count: {device.NeedlesCount}\n");
			relayCommandManager.RunCommandAsync<DeviceSearchCommand>();
		}
	}
}
