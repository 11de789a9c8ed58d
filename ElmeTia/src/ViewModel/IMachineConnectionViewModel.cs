using ElmeTia.Model;
using ElmeTia.Utilities;
using System;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Shared base for machine entries, such as the items in
    /// IManageMachineConnectionsViewModel.Connections, and IDeviceViewModel builds on it. Apart
    /// from IsSelected, which is inherited from ISelectable, every member is read-only. The view
    /// and view model factories take this type when building per-machine windows through CreateView
    /// and CreateViewModel.
    /// </summary>
    public interface IMachineConnectionViewModel : IViewModel, ISelectable, IDisposable
    {
        /// <summary>
        /// Gets the identifier to associate with designs that are exported to this machine.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets the given name of the machine.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the sftp/ftp network status of the associated device.
        /// </summary>
        MachineConnectionNetworkStatus NetworkStatus { get; }

        /// <summary>
        /// Gets the needle count on the associated machine.
        /// </summary>
        int NeedlesCount { get; }

        /// <summary>
        /// Gets the head count on the associated machine.
        /// </summary>
        int HeadsCount { get; }

        /// <summary>
        /// Gets the model of the associated machine.
        /// </summary>
        string MachineModel { get; }

        /// <summary>
        /// Gets the brand o the associated machine.
        /// </summary>
        string MachineBrand { get; }

        /// <summary>
        /// Gets the percentage of storage that is being used on the associated machine.
        /// </summary>
        double StorageUsed { get; }

        /// <summary>
        /// Gets the true the design will be rotated when transferring to the associated machine.
        /// </summary>
        bool RotateDesign { get; }

        /// <summary>
        /// Gets the output file type of the associated machine.
        /// </summary>
        OutputFileTypeData OutputFileType { get; }

        /// <summary>
        /// Gets the legal status of the associated machine.
        /// </summary>
        bool IsLegal { get; }

        /// <summary>
        /// Gets the firmware version of the associated machine. This is used to confirm whether
        /// another firmware version is available.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Gets the current network that the associated machine is connected to.
        /// </summary>
        string NetworkSSID { get; }

        /// <summary>
        /// Sits beside NetworkStatus and NetworkSSID, so one view model carries both the USB
        /// emulation side and the network side of a machine.
        /// </summary>
        USBEmulationProfile EmulationProfile { get; }
    }
}
