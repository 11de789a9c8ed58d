/*
 * Copies the edited configuration values onto the device view model's model. That model then
 * replaces the device manager's entry with the same ID, and the new settings are logged. If the
 * manager holds no device with that ID, the model is still changed but nothing is replaced, and
 * success is still reported.
 */
using ElmeTia.Logging;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Command for applying edits to a device's configuration file edits.
	/// </summary>
	public class ApplyEditDeviceConfigCommand : CallbackRelayCommand<DeviceConfigValues>
	{
		private readonly IDeviceManager deviceManager;

		public ApplyEditDeviceConfigCommand(IDeviceManager deviceManager)
		{
			this.deviceManager = deviceManager;

			execute = Apply;
		}

		private void Apply(DeviceConfigValues values)
		{
			values.DeviceVM.Model.Name = values.DeviceName;
			values.DeviceVM.Model.OutputFileType = values.OutputFileType.Clone();
			values.DeviceVM.Model.OutputFolder = values.OutputFolder;
			values.DeviceVM.Model.MachineBrand = values.MachineBrand;
			values.DeviceVM.Model.MachineModel = values.MachineModel;
			values.DeviceVM.Model.HeadsCount = values.HeadsCount;
			values.DeviceVM.Model.NeedlesCount = values.NeedlesCount;
			values.DeviceVM.Model.RotateDesign = values.RotateDesign;

			// The lookup uses the view model's ID. A null result skips the replacement silently,
			// while the log and the success report below still run.
			DeviceModel device = deviceManager.GetDevice(values.DeviceVM.ID);
			if (device != null)
			{
				deviceManager.ReplaceDevice(device, values.DeviceVM.Model);
			}

			Log.Info($"Applied edit config for device (Tag {values.DeviceVM.Model.ID}):" + 
				   $"\nDevice tag: {values.DeviceVM.Model.Name}" + 
				   $"\nOutput file type: {values.DeviceVM.Model.OutputFileType.Description}\n" + 
				   $"Rotate design: {values.DeviceVM.Model.RotateDesign}\n" + 
				   $"Output folder: {values.DeviceVM.Model.OutputFolder}\n" +
				   $"Machine Model: {values.DeviceVM.Model.MachineModel}\n" +
				   $"Machine Brand: {values.DeviceVM.Model.MachineBrand}\n" +
				   $"Machine Heads Count: {values.DeviceVM.Model.HeadsCount}\n" +
				   $"Machine Needles Count: {values.DeviceVM.Model.NeedlesCount}\n");
			NotifyCommandCompleted(true);
		}
	}
}
