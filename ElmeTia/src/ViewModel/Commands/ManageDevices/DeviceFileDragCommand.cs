/*
 * Supplies the shared canExecute test for device-file drag commands and leaves execute to
 * subclasses. A drag counts only when both files are set and differ, the dragged file is not ".."
 * and the target is a folder.
 */
using ElmeTia.Model;
using ElmeTia.View.Behaviours;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Generic command for handling <see cref="SftpFileDragArgs"/> events.
	/// </summary>
	public abstract class DeviceFileDragCommand : RelayCommand<SftpFileDragArgs>
	{
		public DeviceFileDragCommand()
		{
			canExecute = ShouldDragStateChange;
		}

		private bool ShouldDragStateChange(SftpFileDragArgs args)
		{
			return args.DraggedFile != null && args.TargetFile != null &&
					 args.DraggedFile != args.TargetFile &&
					 args.DraggedFile.Name != ".." &&
					 args.TargetFile.IsDirectory;
		}
	}
}
