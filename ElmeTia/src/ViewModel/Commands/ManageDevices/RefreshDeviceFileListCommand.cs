using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands.ManageDevices
{
	/// <summary>
	/// Updates the list of files listed on the device.
	/// </summary>
	public class RefreshDeviceFileListCommand : RelayCommand<ManageDesignsDeviceViewModel>
	{
		public RefreshDeviceFileListCommand()
		{
			execute = RefreshListing;
			// The base HasParam check is the only condition; no selection is needed.
			canExecute = HasParam;
		}

		private void RefreshListing(ManageDesignsDeviceViewModel device)
		{
			device.UpdateDirectoryList();
		}
	}
}
