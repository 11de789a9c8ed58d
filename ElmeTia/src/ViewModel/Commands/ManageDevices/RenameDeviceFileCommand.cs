/*
 * Renames a device file to its edited name and ends the edit either way. An unchanged name only
 * leaves edit mode. Otherwise the new path is built in the device's working directory and the file
 * is moved under a wait cursor. The listing is reloaded whether or not the move succeeded.
 */
using ElmeTia.Logging;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Command to rename a file on the device.
	/// </summary>
	public class RenameDeviceFileCommand : RelayCommand<DeviceSftpFileValues>
	{
		private readonly IWaitCursorFactory waitCursorFactory;

		public RenameDeviceFileCommand(IWaitCursorFactory waitCursorFactory)
		{
			this.waitCursorFactory = waitCursorFactory;

			canExecute = CanExecute;
			execute = Rename;
		}

		private bool CanExecute(DeviceSftpFileValues values)
		{
			return values != null && values.File != null && values.Device != null;
		}

		private void Rename(DeviceSftpFileValues values)
		{
			var selection = values.File;
			if (selection.Name == selection.EditedName)
			{
				selection.IsEditing = false;
				selection.IsSelected = true;
				return;
			}

			// For example, working directory "/designs" and edited name "b.bin" give
			// "/designs/b.bin".
			var newName = $"{values.Device.WorkingDirectory}/{selection.EditedName}";
			Log.Info($"Moving file from \"{selection.FullName}\" to \"{newName}\" on device (Tag {values.Device.ID})");

			using (waitCursorFactory.CreateWaitCursor())
			{
				if (selection.MoveTo(newName))
				{
					selection.IsSelected = true;
				}
			}

			selection.IsEditing = false;
			values.Device.UpdateDirectoryList();
		}
	}
}
