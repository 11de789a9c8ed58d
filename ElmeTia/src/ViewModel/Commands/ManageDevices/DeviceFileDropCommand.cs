/*
 * Moves a dragged device file into the folder it was dropped on. CanDrop repeats the drag tests
 * and also needs the device. Drop builds the target path and asks the file to move itself under a
 * wait cursor. The device listing is reloaded only when the move reports success.
 */
using ElmeTia.Logging;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Command for when a <see cref="SftpFileViewModel"/> is dropped onto another.
	/// </summary>
	public class DeviceFileDropCommand : RelayCommand<DeviceSftpFileDragValues>
	{
		private readonly IWaitCursorFactory waitCursorFactory;

		public DeviceFileDropCommand(IWaitCursorFactory waitCursorFactory)
		{
			this.waitCursorFactory = waitCursorFactory;

			execute = Drop;
			canExecute = CanDrop;
		}

		private bool CanDrop(DeviceSftpFileDragValues values)
		{
			return values != null && values.Device != null && values.DragArgs != null &&
					values.DragArgs.DraggedFile != null && values.DragArgs.TargetFile != null &&
					values.DragArgs.DraggedFile != values.DragArgs.TargetFile &&
					values.DragArgs.DraggedFile.Name != ".." &&
					values.DragArgs.TargetFile.IsDirectory;
		}

		private void Drop(DeviceSftpFileDragValues values)
		{
			using (waitCursorFactory.CreateWaitCursor())
			{
				// Paths are joined with "/". For example, dragging "a.bin" onto "/designs/old"
				// gives "/designs/old/a.bin".
				var newName = $"{values.DragArgs.TargetFile.FullName}/{values.DragArgs.DraggedFile.Name}";
				Log.Info($"Moving file from \"{values.DragArgs.DraggedFile.FullName}\" to \"{newName}\" on device (Tag {values.Device.ID})");

				if (values.DragArgs.DraggedFile.MoveTo(newName))
				{
					values.Device.UpdateDirectoryList();
				}
			}
		}
	}
}
