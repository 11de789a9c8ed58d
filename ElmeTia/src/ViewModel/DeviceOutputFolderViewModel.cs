/*
 * Builds the list of storage folders offered for a device's output location and turns the
 * selection back into the string stored in the device config. The first entry is a localized root
 * label that stands for an empty folder. The list is built once in the constructor from fixed
 * entries, optional commercial-machine entries and the device's current folder.
 */
using System.Collections.Generic;
using System.Linq;
using ElmeTia.Model.Product;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel
{
    public class DeviceOutputFolderViewModel : ObservableObject, IDeviceOutputFolderViewModel
    {
        private readonly string rootStorageFolderName;
        private string _selectedStorageFolder;

        private readonly IProdDiff prodDiff;

        public string SelectedStorageFolder
        {
            get { return _selectedStorageFolder; }
            set { SetProperty(ref _selectedStorageFolder, value); }
        }
        public List<string> StorageFolders { get; private set; }

        public DeviceOutputFolderViewModel(IDeviceViewModel deviceVM, IProdDiff prodDiff)
        {
            this.prodDiff = prodDiff;

            rootStorageFolderName = DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_ROOT_FOLDER);

            InitOutputFolderList(deviceVM);
        }

        /// <summary>
        /// Avoid writing the string 'Root' to config property. Write only empty string in this case.
        /// </summary>
        public string GetProcessedOutFolderString()
        {
            string storageFolder = SelectedStorageFolder;
            // A selected root label becomes "", and that empty string is returned unchanged.
            if (storageFolder == rootStorageFolderName)
            {
                storageFolder = string.Empty;
            }

            // Always append / at the end (if string is not empty)
            if (storageFolder.Length > 0 && storageFolder[storageFolder.Length - 1] != '/')
            {
                storageFolder += "/";
            }

            return storageFolder;
        }

        private void InitOutputFolderList(IDeviceViewModel deviceVM)
        {
            StorageFolders = new List<string> { rootStorageFolderName, "EMB/embf/" };
            // The two extra folders are offered only when the commercial-machines feature is
            // present.
            if(prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES))
            {
                StorageFolders.Add("Designs.tfd/");
                StorageFolders.Add("Designs.fdr/");
            }

            // An exact, case-sensitive match against the list, so a stored "EMB/embf" without its
            // trailing slash does not match "EMB/embf/".
            string outputFolder = StorageFolders.FirstOrDefault(folder => folder == deviceVM.OutputFolder);
            if (outputFolder != null)
            {
                SelectedStorageFolder = outputFolder;
                return;
            }

            // An unlisted, non-empty folder such as "Custom/" is appended as the last entry and
            // selected, so the current value stays selectable.
            if (!string.IsNullOrEmpty(deviceVM.OutputFolder))
            {
                StorageFolders.Add(deviceVM.OutputFolder);
                SelectedStorageFolder = StorageFolders.Last();
                return;
            }

            // A null or empty stored folder selects the root entry.
            SelectedStorageFolder = StorageFolders.First();
        }
    }
}
