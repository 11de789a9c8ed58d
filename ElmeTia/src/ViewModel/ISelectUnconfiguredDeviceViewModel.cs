using System;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Unconfigured-device step of device setup. Created with the shared setup context through
    /// IViewModelFactory.CreateDeviceSetupViewModel.
    /// </summary>
    public interface ISelectUnconfiguredDeviceViewModel : IViewModel, IDisposable
    {
        IDeviceSetupContext DeviceSetupContext { get; }

        ICollectionView UnconfiguredDevices { get; }
    }
}
