/*
 * Holds the setup context, a device options view model, and callback commands that initialise an
 * unconfigured device and connect.
 */
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    public interface IDeviceSetupViewModel : IViewModel, System.IDisposable
    {
        CallbackRelayCommand<IDeviceSetupContext> InitialiseUnconfiguredDeviceCommand { get; }

        CallbackRelayCommand<DeviceSetupValues> ConnectCommand { get; }

        IDeviceSetupContext DeviceSetupContext { get; }

        IDeviceOptionsViewModel DeviceOptionsVM { get; }
    }
}
