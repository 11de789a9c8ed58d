using ElmeTia.View.Behaviours;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Command for handling when a file is dragged over another.
	/// </summary>
	public class DeviceFileDragEnterCommand : DeviceFileDragCommand
	{
		public DeviceFileDragEnterCommand()
		{
			execute = DragEnter;
		}

		private void DragEnter(SftpFileDragArgs args)
		{
			// Marks the directory under the cursor as the drop target.
			args.TargetFile.IsSelected = true;
		}
	}
}
