using System;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Firmware update dialog for the selected device.
    /// </summary>
    public interface IUpdateFirmwareViewModel : IViewModel, IDisposable
    {
        string UpdateFilePath { get; set; }

        string NewUpdateVersion { get; }

        bool WindowCloseTrigger { get; }

        IDeviceViewModel DeviceVM { get; }

        /// <summary>
        /// Returns the chosen file path, which becomes UpdateFilePath.
        /// </summary>
        ICallbackRelayCommand<object, string> BrowseCommand { get; }

        ICallbackRelayCommand<FirmwareUpdateValues, bool> UpdateCommand { get; }
    }
}
