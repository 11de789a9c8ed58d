/*
 * Deletes the files and folders selected in a device's design listing after one confirmation.
 * CanDelete and DeleteSelected both guard against the ".." entry that stands for the parent
 * folder. Deletion runs under a wait cursor: folders go through the device view model and plain
 * files through their own Delete. The listing is then reloaded.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Utilities;
using DraneZa;
using System.Linq;
using System.Windows;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Delete multiple/single files from the device.
	/// </summary>
	public class DeleteSelectedDeviceFilesCommand : RelayCommand<ManageDesignsDeviceViewModel>
	{
		/// <summary>
		/// File name representing the directory one level up from the current one. This can not be deleted.
		/// </summary>
		private const string prevDirFileName = "..";

		private readonly IWaitCursorFactory waitCursorFactory;

		public DeleteSelectedDeviceFilesCommand(IWaitCursorFactory waitCursorFactory)
		{
			this.waitCursorFactory = waitCursorFactory;

			canExecute = CanDelete;
			execute = DeleteSelected;
		}

		private bool CanDelete(ManageDesignsDeviceViewModel device)
		{
			if (device == null)
			{
				return false;
			}

			var selectedFiles = device.SelectedFiles;

			// A lone ".." selection disables the command. A ".." mixed with other files is allowed
			// and is skipped during deletion.
			if (selectedFiles.Count() == 1)
			{
				return selectedFiles.First().Name != prevDirFileName;
			}

			return selectedFiles.Any();
		}

		private void DeleteSelected(ManageDesignsDeviceViewModel device)
		{
			// The confirmation names the file only when exactly one is selected.
			string message = device.SelectedFiles.Count() == 1
					? ResManager.GetFormattedString(StrKeys.IDS_CONFIRM_DELETE_DESIGN, device.SelectedFiles.First().Name)
					: ResManager.GetString(StrKeys.IDS_CONFIRM_DELETE_DESIGNS);

			if (MessageBox.ShowConfirmation(message, ResManager.GetString(StrKeys.IDS_CONFIRM)) != MessageBoxResult.Yes)
			{
				return;
			}

			using (waitCursorFactory.CreateWaitCursor())
			{
				foreach (SftpFileViewModel file in device.SelectedFiles)
				{
					if (file.Name != prevDirFileName)
					{
						if (file.IsDirectory)
						{
							device.DeleteDirectory(file.FullName);
						}
						else
						{
							Log.Info($"Deleting file \"{file.FullName}\" from device (Tag {device.ID})");
							file.Delete();
						}
					}
				}
			}

			// The listing is reloaded even when some entries were skipped, so the view shows what
			// remains on the device.
			device.UpdateDirectoryList();
		}
	}
}
