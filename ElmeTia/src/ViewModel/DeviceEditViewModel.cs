/*
 * Hosts the device edit window by combining five tab view models (info, design options, Wi-Fi,
 * storage and delete) around the device taken from the selection handler, so SelectedDevice must
 * be set before this is built. The tabs' change checks together decide whether Apply is enabled,
 * and ApplyChanges pushes only the tabs that report pending edits. Closing is requested by setting
 * WindowCloseTrigger to true. That happens after a fully successful OK, or when the delete tab
 * raises DeviceRemoved. Dispose unhooks that event and releases the commands made for this
 * instance.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Product;
using ElmeTia.Model;
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using ElmeTia;
using System;
using System.Windows.Input;
using ElmeTia.Logging;
using System.Security.Cryptography;

namespace ElmeTia.ViewModel
{
    public sealed class DeviceEditViewModel : ObservableObject, IDeviceEditViewModel
    {
        /// <summary>
        /// Tab indices compared with SelectedTab; the delete tab must stay at index 4 for
        /// IsDeleteTabSelected to track it.
        /// </summary>
        private const int infoTabIndex = 0;
        private const int deleteTabIndex = 4;

        private readonly IRelayCommandManager relayCommandManager;
        private bool _isDeleteTabSelected;
        private int _selectedTab;
        private bool _windowCloseTrigger;
        /// <summary>
        /// Only ever set to true here, to ask for the window to close; nothing in this class resets
        /// it.
        /// </summary>
        public bool WindowCloseTrigger
        {
            get { return _windowCloseTrigger; }
            set
            {
                SetProperty(ref _windowCloseTrigger, value);
            }
        }

        public IDeviceViewModel DeviceVM { get; }
        public IDeviceInfoViewModel DeviceInfoViewModel { get; }
        public IDesignOptionsViewModel DesignOptionsViewModel { get; }
        public IWifiSettingsViewModel WifiSettingsViewModel { get; }
        public IStorageConfigViewModel StorageConfigViewModel { get; }
        public IDeleteDeviceViewModel DeleteDeviceViewModel { get; }
        public int SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                SetProperty(ref _selectedTab, value);
                // Recomputed on every set, so SelectedTab = 4 gives true and SelectedTab = 0 gives
                // false.
                IsDeleteTabSelected = _selectedTab == deleteTabIndex;
            }
        }
        public ICommand ManageDesignsCommand { get; }

        public RelayCommand ApplyChangesCommand
        {
            // A new RelayCommand is built on each get, and its can-execute check is
            // CanApplyChanges.
            get { return new RelayCommand(OnApply, CanApplyChanges); }
        }

        public RelayCommand ApplyChangesAndCloseCommand
        {
            // No can-execute check, so OK stays enabled even with no edits; ApplyChanges then
            // returns true and the window closes.
            get { return new RelayCommand(OnOk); }
        }

        public bool IsDeleteTabSelected
        {
            get { return _isDeleteTabSelected; }
            set
            {
                SetProperty(ref _isDeleteTabSelected, value);
            }
        }

        public DeviceEditViewModel(
            IDeviceInfoViewModel deviceInfoViewModel,
            IDesignOptionsViewModel designOptionsViewModel,
            IWifiSettingsViewModel wifiSettingsViewModel,
            IStorageConfigViewModel storageConfigViewModel,
            IDeleteDeviceViewModel deleteDeviceViewModel,
            IDeviceSelectionHandler deviceSelectionHandler,
            IRelayCommandManager relayCommandManager)
		{
            this.relayCommandManager = relayCommandManager;
            DeviceInfoViewModel = deviceInfoViewModel;
            WifiSettingsViewModel = wifiSettingsViewModel;
            StorageConfigViewModel = storageConfigViewModel;
            DesignOptionsViewModel = designOptionsViewModel;
            DeleteDeviceViewModel = deleteDeviceViewModel;

            // Read once; later changes to the handler's selection do not affect this instance.
            DeviceVM = deviceSelectionHandler.SelectedDevice;

            ManageDesignsCommand = relayCommandManager.MakeCommand<OpenManageDesignsCommand>(this);

            // A device that is not IsLegal opens directly on the delete tab, which also sets
            // IsDeleteTabSelected through the SelectedTab setter.
            SelectedTab = DeviceVM.IsLegal ? infoTabIndex : deleteTabIndex;

            DeleteDeviceViewModel.DeviceRemoved += DeviceRemovedHandler;
        }

        public void Dispose()
        {
            DeleteDeviceViewModel.DeviceRemoved -= DeviceRemovedHandler;
            relayCommandManager.ReleaseCommands(this);
        }

        public bool CanApplyChanges(object param)
        {
            try
            {
                // A null device or model returns false before any tab is asked; otherwise one tab
                // with pending edits is enough to enable Apply. Exceptions from any check are
                // logged and treated as false.
                return DeviceVM != null
                    && DeviceVM.Model != null
                    && (DeviceInfoViewModel.CanApplyChanges()
                    || WifiSettingsViewModel.CanApplyChanges()
                    || StorageConfigViewModel.CanApplyChanges()
                    || DesignOptionsViewModel.CanApplyChanges());
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }
        }

        private bool ApplyChanges()
        {
            // The non-short-circuit &= keeps applying later tabs after an earlier failure, and the
            // result is false if any applied tab failed.
            bool success = true;

            if (DeviceInfoViewModel.CanApplyChanges())
            {
                success &= DeviceInfoViewModel.ApplyChanges();
            }
            if (WifiSettingsViewModel.CanApplyChanges())
            {
                success &= WifiSettingsViewModel.ApplyChanges();
            }
            if (StorageConfigViewModel.CanApplyChanges())
            {
                success &= StorageConfigViewModel.ApplyChanges();
            }
            if (DesignOptionsViewModel.CanApplyChanges())
            {
                success &= DesignOptionsViewModel.ApplyChanges();
            }

            return success;
        }

        public void OnOk(object sender)
        {
            // The window closes only when every tab that had changes applied them successfully.
            if (ApplyChanges())
            {
                WindowCloseTrigger = true;
            }
        }

        public void OnApply(object sender)
        {
            // The result is ignored and the window stays open whether or not applying succeeded.
            ApplyChanges();
        }

        private void DeviceRemovedHandler(object sender, EventArgs e)
        {
            WindowCloseTrigger = true;
        }
    }
}
