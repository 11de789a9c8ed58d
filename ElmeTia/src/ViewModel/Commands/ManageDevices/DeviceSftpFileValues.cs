/*
 * Bundles a device view model with one of its files as the single parameter the rename command
 * takes. Both values are fixed at construction.
 */
namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Values to execute <see cref="RenameDeviceFileCommand"/>.
	/// </summary>
	public class DeviceSftpFileValues
	{
		public ManageDesignsDeviceViewModel Device { get; }
		public SftpFileViewModel File { get; }

		public DeviceSftpFileValues(ManageDesignsDeviceViewModel device, SftpFileViewModel file)
		{
			Device = device;
			File = file;
		}
	}
}
