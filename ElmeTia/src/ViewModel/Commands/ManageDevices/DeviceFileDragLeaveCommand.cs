using ElmeTia.View.Behaviours;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Command for handling when a file is dragged off of another.
	/// </summary>
	public class DeviceFileDragLeaveCommand : DeviceFileDragCommand
	{
		public DeviceFileDragLeaveCommand()
		{
			execute = DragLeave;
		}

		private void DragLeave(SftpFileDragArgs args)
		{
			// Clears the mark set when the drag entered this directory.
			args.TargetFile.IsSelected = false;
		}
	}
}
