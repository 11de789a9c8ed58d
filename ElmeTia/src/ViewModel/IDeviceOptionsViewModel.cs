/*
 * Exposes a device view model, child view models for the output folder and output file type list,
 * read-only machine details and the rotation flag, with change notifications.
 */
using ElmeTia.Model.Product;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    public interface IDeviceOptionsViewModel : IViewModel, INotifyPropertyChanged, System.IDisposable
    {
        IDeviceViewModel DeviceVM { get; }

        IDeviceOutputFolderViewModel OutputFolderViewModel { get; }

        IOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        string DeviceName { get; }

        int HeadsCount { get; }

        int NeedlesCount { get; }

        string MachineBrand { get; }

        string MachineModel { get; }

        bool RotateDesign { get; }
    }
}
