/*
 * Drives a firmware-update dialog for the device selected at construction. BrowseCommand returns a
 * chosen path, and UpdateFileChosen stores it in UpdateFilePath. The UpdateFilePath setter reads a
 * version out of the file name when the extension matches the product's firmware extension;
 * otherwise NewUpdateVersion keeps its previous text. When UpdateCommand completes successfully,
 * its handler sets WindowCloseTrigger. Dispose detaches both completion handlers before releasing
 * the commands.
 */
using System.IO;
using ElmeTia.Model.Product;
using ElmeTia.ViewModel.Commands;
using DraneZa;
using DeviceConfig = ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    public sealed class UpdateFirmwareViewModel : ObservableObject, IViewModel, IUpdateFirmwareViewModel
    {
        private readonly IRelayCommandManager relayCommandManager;

        private readonly IDeviceProdDiff deviceProdDiff;

        private string _updateFilePath;

        private string _newUpdateVersion;

        private bool _windowCloseTrigger;

        public string UpdateFilePath
        {
            get
            {
                return _updateFilePath;
            }

            set
            {
                // Version parsing runs only when SetProperty reports a change, so assigning the
                // same path again does nothing.
                if(SetProperty(ref _updateFilePath, value))
                {
                    // This is an exact string comparison that includes the dot and letter case.
                    // For example, if the product's extension were ".bin", then "fw.bin" would
                    // match but "fw.BIN" would not.
                    if(Path.GetExtension(value) == deviceProdDiff.FirmwareUpdateFileExtension)
                    {
                        // Only the file name, without its directory, is passed for parsing. A null
                        // or empty result is shown as the localized not-available text.
                        string version = DeviceConfig.ApplyFirmwareUpdateCommand.GetFirmwareVersion(Path.GetFileName(value));
                        NewUpdateVersion = (string.IsNullOrEmpty(version)) ? ResManager.GetString(StrKeys.IDS_NA) : version;
                    }
                }
            }
        }

        public bool WindowCloseTrigger
        {
            get
            {
                return _windowCloseTrigger;
            }

            set
            {
                SetProperty(ref _windowCloseTrigger, value);
            }
        }

        public string NewUpdateVersion
        {
            get
            {
                return _newUpdateVersion;
            }

            set
            {
                SetProperty(ref _newUpdateVersion, value);
            }
        }

        public IDeviceViewModel DeviceVM { get; }

        public ICallbackRelayCommand<object, string> BrowseCommand { get; }

        public ICallbackRelayCommand<DeviceConfig.FirmwareUpdateValues, bool> UpdateCommand { get; }

        public UpdateFirmwareViewModel(IDeviceSelectionHandler selector, IRelayCommandManager relayCommandManager, IDeviceProdDiff deviceProdDiff)
        {
            this.relayCommandManager = relayCommandManager;
            this.deviceProdDiff = deviceProdDiff;
            UpdateCommand = relayCommandManager.MakeCommand<DeviceConfig.ApplyFirmwareUpdateCommand>(this);
            BrowseCommand = relayCommandManager.MakeCommand<UpdateFileBrowseCommand>(this);

            // These handlers are attached after the commands exist, and Dispose removes them
            // before ReleaseCommands runs.
            UpdateCommand.CommandCompleted += UpdateCompleted;
            BrowseCommand.CommandCompleted += UpdateFileChosen;

            DeviceVM = selector.SelectedDevice;
            UpdateFilePath = string.Empty;
            // Set directly so that the version shows the not-available text before any file is
            // chosen.
            NewUpdateVersion = ResManager.GetString(StrKeys.IDS_NA);
        }

        public void Dispose()
        {
            BrowseCommand.CommandCompleted -= UpdateFileChosen;
            UpdateCommand.CommandCompleted -= UpdateCompleted;
            relayCommandManager.ReleaseCommands(this);
        }

        private void UpdateCompleted(object sender, CommandCompletedEventArgs<bool> e)
        {
            // A failed update leaves WindowCloseTrigger unchanged.
            if (e.ReturnValue)
            {
                WindowCloseTrigger = true;
            }
        }

        private void UpdateFileChosen(object sender, CommandCompletedEventArgs<string> e)
        {
            // A browse that returns null or empty, such as a cancelled dialog, leaves the current
            // path and version untouched.
            if (!string.IsNullOrEmpty(e.ReturnValue))
            {
                UpdateFilePath = e.ReturnValue;
            }
        }
    }
}
