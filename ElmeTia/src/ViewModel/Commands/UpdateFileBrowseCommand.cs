/*
 * A file browse command whose dialog lists only firmware update files, using deviceProdDiff's
 * extension. Example: an extension ".upd" gives the filter "Update files (*.upd)|*.upd".
 */
using ElmeTia.Model.Product;

namespace ElmeTia.ViewModel.Commands
{
    public class UpdateFileBrowseCommand : FileBrowseCommand
    {
        private readonly IDeviceProdDiff deviceProdDiff;

        public UpdateFileBrowseCommand(IDeviceProdDiff deviceProdDiff)
        {
            this.deviceProdDiff = deviceProdDiff;
        }

        protected override string FileFilter
        {
            get => "Update files (*" + deviceProdDiff.FirmwareUpdateFileExtension + ")|*" + deviceProdDiff.FirmwareUpdateFileExtension;
        }
    }
}
