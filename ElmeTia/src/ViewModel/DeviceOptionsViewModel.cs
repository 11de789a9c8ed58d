/*
 * Collects the name, machine details and output settings for the device currently held by the
 * setup context. The output folder and output file type list view models are created through the
 * factory for the context's DeviceVM. They are destroyed and recreated whenever the context raises
 * a DeviceVM change. Dispose destroys them and stops listening. CanSubmit only requires a device
 * name that is not blank.
 */
using ElmeTia.Model;
using ElmeTia.Model.Product;
using System;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    public sealed class DeviceOptionsViewModel : ObservableObject, IDeviceOptionsViewModel
    {
        private readonly IDeviceSetupContext deviceSetupContext;
        private readonly IProdDiff prodDiff;
        private readonly IViewModelFactory viewModelFactory;

        private string _deviceName;
        private IDeviceOutputFolderViewModel _outputFolderViewModel;
        private IOutputFileTypeListViewModel _outputFileTypeListViewModel;

        /// <summary>
        /// Read through the context each time, so it reflects ReplaceDeviceVM calls without keeping
        /// a local copy.
        /// </summary>
        public IDeviceViewModel DeviceVM => deviceSetupContext.DeviceVM;

        public IDeviceOutputFolderViewModel OutputFolderViewModel
        {
            get => _outputFolderViewModel;
            private set => SetProperty(ref _outputFolderViewModel, value, nameof(OutputFolderViewModel));
        }

        public IOutputFileTypeListViewModel OutputFileTypeListViewModel
        {
            get => _outputFileTypeListViewModel;
            private set => SetProperty(ref _outputFileTypeListViewModel, value, nameof(OutputFileTypeListViewModel));
        }

        public bool CanSubmit => !String.IsNullOrWhiteSpace(DeviceName);

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                SetProperty(ref _deviceName, value, nameof(DeviceName));
                // CanSubmit is computed from DeviceName, so its change is raised with every name
                // assignment.
                RaisePropertyChangedEvent(nameof(CanSubmit));
            }
        }

        /// <summary>
        /// These machine fields are plain properties without change notification. The constructor
        /// seeds them with one head, one needle and an empty brand and model.
        /// </summary>
        public int HeadsCount { get; set; }

        public int NeedlesCount { get; set; }

        public bool CommercialMachinesSupported => prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES);

        public string MachineBrand { get; set; }

        public string MachineModel { get; set; }

        public bool RotateDesign { get; set; }

        public DeviceOptionsViewModel(IDeviceSetupContext deviceSetupContext, IProdDiff prodDiff, IViewModelFactory viewModelFactory)
        {
            this.deviceSetupContext = deviceSetupContext;
            this.prodDiff = prodDiff;
            this.viewModelFactory = viewModelFactory;

            HeadsCount = 1;
            NeedlesCount = 1;
            MachineBrand = String.Empty;
            MachineModel = String.Empty;

            deviceSetupContext.PropertyChanged += DeviceSetupContext_PropertyChanged;
            RefreshOutputViewModels();
        }

        public void Dispose()
        {
            deviceSetupContext.PropertyChanged -= DeviceSetupContext_PropertyChanged;
            CleanOutputViewModels();
        }

        /// <summary>
        /// Destroy is called only for children that exist, so the first refresh, with both
        /// properties still null, does nothing here.
        /// </summary>
        private void CleanOutputViewModels()
        {
            if (OutputFolderViewModel != null)
            {
                viewModelFactory.Destroy(OutputFolderViewModel);
            }

            if (OutputFileTypeListViewModel != null)
            {
                viewModelFactory.Destroy(OutputFileTypeListViewModel);
            }
        }

        private void RefreshOutputViewModels()
        {
            CleanOutputViewModels();

            // With no device, the old children are destroyed and no new ones are made.
            if (DeviceVM == null)
            {
                return;
            }

            OutputFolderViewModel = viewModelFactory.CreateDeviceOutputFolderViewModel(DeviceVM);
            // The file type list is built for the EmbroideryConnectDevice connection type,
            // starting from the device's current output file type.
            OutputFileTypeListViewModel = viewModelFactory.CreateOutputFileTypeListViewModel(MachineConnectionType.EmbroideryConnectDevice, DeviceVM.OutputFileType);
        }

        private void DeviceSetupContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DeviceVM changes rebuild the children; other context changes, such as
            // SelectedNetwork, are ignored.
            if (e.PropertyName == nameof(IDeviceSetupContext.DeviceVM))
            {
                RefreshOutputViewModels();
            }
        }
    }
}
