/*
 * Pairs the device view model with the drag arguments so the drop command gets both as its single
 * parameter. Both values are set once in the constructor.
 */
using ElmeTia.Model;
using ElmeTia.View.Behaviours;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Values to execute <see cref="DeviceFileDropCommand"/>.
	/// </summary>
	public class DeviceSftpFileDragValues
	{
		public ManageDesignsDeviceViewModel Device { get; }
		public SftpFileDragArgs DragArgs { get; }

		public DeviceSftpFileDragValues(ManageDesignsDeviceViewModel device, SftpFileDragArgs dragArgs)
		{
			Device = device;
			DragArgs = dragArgs;
		}
	}
}
