/*
 * Lists everything the device edit window binds to: the edited device, the view models of its
 * tabs, the selected tab index, and the commands that apply changes with or without closing. Only
 * SelectedTab can be assigned through the interface; every other member is get-only.
 */
using System;
using System.Windows.Input;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Edit window for the selected device, hosting one view model per tab.
    /// </summary>
    public interface IDeviceEditViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// Get-only, so only the implementation can raise it; the view can only read it.
        /// </summary>
        bool WindowCloseTrigger { get; }

        IDeviceViewModel DeviceVM { get; }

        IDeviceInfoViewModel DeviceInfoViewModel { get; }

        IDesignOptionsViewModel DesignOptionsViewModel { get; }

        IWifiSettingsViewModel WifiSettingsViewModel { get; }

        IStorageConfigViewModel StorageConfigViewModel { get; }

        IDeleteDeviceViewModel DeleteDeviceViewModel { get; }

        int SelectedTab { get; set; }

        bool IsDeleteTabSelected { get; }

        ICommand ManageDesignsCommand { get; }

        RelayCommand ApplyChangesCommand { get; }

        RelayCommand ApplyChangesAndCloseCommand { get; }
    }
}
