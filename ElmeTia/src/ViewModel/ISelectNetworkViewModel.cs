using System;
using System.Collections.ObjectModel;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Wi-Fi selection step of device setup. Created with the shared setup context through
    /// IViewModelFactory.CreateDeviceSetupViewModel.
    /// </summary>
    public interface ISelectNetworkViewModel : IViewModel, IDisposable
    {
        bool CanSubmit { get; }

        IDeviceViewModel DeviceVM { get; }

        ObservableCollection<NetworkInformationViewModel> Networks { get; }
    }
}
