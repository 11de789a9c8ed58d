/*
 * Puts the first selected device file into edit mode, unless nothing is selected or the first
 * selection is the ".." entry.
 */
using System.Linq;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Starts editing a selected <see cref="SftpFileViewModel"/> on the device.
	/// </summary>
	public class EditDeviceFileNameCommand : RelayCommand<ManageDesignsDeviceViewModel>
	{
		public EditDeviceFileNameCommand()
		{
			canExecute = CanEditFileName;
			execute = EditFileName;
		}

		private bool CanEditFileName(ManageDesignsDeviceViewModel device)
		{
			if (device == null)
			{
				return false;
			}

			var selected = device.SelectedFiles.FirstOrDefault();
			return selected != null && selected.Name != "..";
		}

		private void EditFileName(ManageDesignsDeviceViewModel device)
		{
			// This relies on CanEditFileName having found a first selection; an empty selection
			// would make First throw.
			device.SelectedFiles.First().IsEditing = true;
		}
	}
}
