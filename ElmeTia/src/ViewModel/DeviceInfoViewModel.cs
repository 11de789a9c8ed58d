/*
 * Keeps editable copies of the selected device's info fields, filled from the device once at
 * construction, and compares them with the device model to detect pending edits. Choosing the
 * output folder and the file type is handed to two child view models built by the factory and
 * destroyed in Dispose. ApplyChanges first checks that the name is not used by another device,
 * then packs every editable value into a DeviceConfigValues and runs the apply command through the
 * command manager. It returns that command's result to the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

using ElmeTia.Model.Product;
using ElmeTia.View;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public sealed class DeviceInfoViewModel : ObservableObject, IDeviceInfoViewModel
    {
        private string _deviceName;
        private string _machineModel;
        private string _machineBrand;
        private int _headsCount;
        private int _needlesCount;
        private string _firmwareVersion;
        private string _deviceId;
        private bool _rotateDesign;

        private readonly IRelayCommandManager relayCommandManager;
        private readonly IDeviceManager deviceManager;
        private readonly IViewModelFactory viewModelFactory;
        private readonly IProdDiff prodDiff;

        #region Public properties
        public string MachineBrand
        {
            get { return _machineBrand; }
            set { SetProperty(ref _machineBrand, value); }
        }

        public int HeadsCount
        {
            get { return _headsCount; }
            set { SetProperty(ref _headsCount, value); }
        }

        public int NeedlesCount
        {
            get { return _needlesCount; }
            set { SetProperty(ref _needlesCount, value); }
        }

        public string MachineModel
        {
            get { return _machineModel; }
            set { SetProperty(ref _machineModel, value); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { SetProperty(ref _firmwareVersion, value); }
        }

        public string DeviceID
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value); }
        }
        
        public bool RotateDesign
        {
            get { return _rotateDesign; }
            set { SetProperty(ref _rotateDesign, value); }
        }

        /// <summary>
        /// Commercial machines supported will add additional device output formats to the EC, such as TFD,
        /// when EC is paired with a device that is compatible with an embroidery machine that is registered in
        /// memory.
        /// </summary>
        public bool CommercialMachinesSupported
        {
            // Queried on each get, not cached.
            get { return prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES); }
        }

        public IDeviceViewModel DeviceVM { get; }

        public IDeviceOutputFolderViewModel OutputFolderViewModel { get; }
        public IOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        #endregion

        #region Commands
        public ICommand UpdateFirmwareCommand { get; }
        #endregion

        public DeviceInfoViewModel(
            IDeviceSelectionHandler deviceSelectionHandler,
            IRelayCommandManager relayCommandManager,
            IDeviceManager deviceManager,
            IViewModelFactory viewModelFactory,
            IProdDiff prodDiff)
        {
            this.deviceManager = deviceManager;
            this.relayCommandManager = relayCommandManager;
            this.viewModelFactory = viewModelFactory;
            this.prodDiff = prodDiff;

            // The selection handler must already hold a device, since its fields are read right
            // away.
            DeviceVM = deviceSelectionHandler.SelectedDevice;

            // The fields are copied once, so later model changes do not show up here.
            // FirmwareVersion and DeviceID are displayed only; neither CanApplyChanges nor
            // ApplyChanges uses them.
            DeviceID = DeviceVM.ID;
            DeviceName = DeviceVM.Name;
            HeadsCount = DeviceVM.HeadsCount;
            NeedlesCount = DeviceVM.NeedlesCount;
            MachineModel = DeviceVM.MachineModel;
            MachineBrand = DeviceVM.MachineBrand;
            FirmwareVersion = DeviceVM.FirmwareVersion;
            RotateDesign = DeviceVM.RotateDesign;

            OutputFolderViewModel = viewModelFactory.CreateDeviceOutputFolderViewModel(DeviceVM);
            // The initial file type selection is seeded from the device's current output file
            // type.
            OutputFileTypeListViewModel = viewModelFactory.CreateOutputFileTypeListViewModel(MachineConnectionType.EmbroideryConnectDevice, DeviceVM.OutputFileType);

            UpdateFirmwareCommand = relayCommandManager.MakeCommand<OpenDeviceWindowCommand<IUpdateFirmwareView>>(this);
        }

        public void Dispose()
        {
            relayCommandManager.ReleaseCommands(this);
            // Commands are released first, then both child view models are handed back to the
            // factory that created them.
            viewModelFactory.Destroy(OutputFileTypeListViewModel);
            viewModelFactory.Destroy(OutputFolderViewModel);
        }

        public bool CanApplyChanges()
        {
            // Compares against DeviceVM.Model rather than the copied fields. The folder is
            // compared in its processed form, so a Root selection matches a model folder of empty
            // string.
            return
                !DeviceVM.Model.Name.Equals(DeviceName) ||
                !DeviceVM.Model.OutputFileType.Equals(OutputFileTypeListViewModel.SelectedOutputFileType.Model) ||
                !DeviceVM.Model.OutputFolder.Equals(OutputFolderViewModel.GetProcessedOutFolderString()) ||
                !DeviceVM.Model.MachineModel.Equals(MachineModel) ||
                !DeviceVM.Model.MachineBrand.Equals(MachineBrand)||
                DeviceVM.Model.RotateDesign != RotateDesign || 
                DeviceVM.Model.HeadsCount != HeadsCount ||
                DeviceVM.Model.NeedlesCount != NeedlesCount;
        }

        public bool ApplyChanges()
        {
            // On a duplicate name nothing is applied and false is returned, so OK in the edit
            // window keeps it open.
            if(!ValidateDeviceName())
            {
                return false;
            }

            DeviceConfigValues values = new DeviceConfigValues(
                DeviceName,
                OutputFolderViewModel.GetProcessedOutFolderString(),
                OutputFileTypeListViewModel.SelectedOutputFileType.Model,
                MachineModel,
                MachineBrand,
                HeadsCount,
                NeedlesCount,
                RotateDesign,
                DeviceVM);
            
            // The command's boolean result becomes this tab's success value in the edit window's
            // ApplyChanges.
            return relayCommandManager.RunCallbackCommand<ApplyEditDeviceConfigCommand, DeviceConfigValues>(values);
        }

        private bool ValidateDeviceName()
        {
            // Other devices are excluded by ID so that keeping the current name passes. The string
            // == test is case-sensitive, so "Shop" and "shop" do not count as duplicates.
            if (deviceManager.Devices.Any(device => device.ID != DeviceVM.ID && device.Name == DeviceName))
            {
                Utilities.MessageBox.ShowError(DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_DEVICE_NAME_ALREADY_EXISTS));
                return false;
            }

            return true;
        }
    }
}
