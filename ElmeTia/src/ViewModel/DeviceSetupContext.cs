/*
 * Holds the state the setup view models read: whether any or several unconfigured devices are
 * connected, which one is selected, the view model of the device being set up, and the chosen
 * network. View models in this document that take an IDeviceSetupContext react to its DeviceVM and
 * SelectedNetwork change notifications. The context owns DeviceVM: ReplaceDeviceVM creates it
 * through the factory, and either ReplaceDeviceVM or Dispose destroys it.
 */
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    public sealed class DeviceSetupContext : ObservableObject, IDeviceSetupContext
    {
        private readonly IViewModelFactory viewModelFactory;

        private bool _anyUnconfiguredDevicesConnected;
        private bool _multipleUnconfiguredDevicesConnected;
        private UnconfiguredDeviceData _selectedUnconfiguredDevice;
        private IDeviceViewModel _deviceVM;
        private NetworkInformationViewModel _selectedNetwork;

        public bool AnyUnconfiguredDevicesConnected
        {
            get => _anyUnconfiguredDevicesConnected;
            set => SetProperty(ref _anyUnconfiguredDevicesConnected, value, nameof(AnyUnconfiguredDevicesConnected));
        }

        public bool MultipleUnconfiguredDevicesConnected
        {
            get => _multipleUnconfiguredDevicesConnected;
            set => SetProperty(ref _multipleUnconfiguredDevicesConnected, value, nameof(MultipleUnconfiguredDevicesConnected));
        }

        public UnconfiguredDeviceData SelectedUnconfiguredDevice
        {
            get => _selectedUnconfiguredDevice;
            set => SetProperty(ref _selectedUnconfiguredDevice, value, nameof(SelectedUnconfiguredDevice));
        }

        public IDeviceViewModel DeviceVM
        {
            get => _deviceVM;
            // DeviceID derives from DeviceVM, so every assignment also raises DeviceID.
            private set
            {
                SetProperty(ref _deviceVM, value, nameof(DeviceVM));
                RaisePropertyChangedEvent(nameof(DeviceID));
            }
        }

        public string DeviceID => DeviceVM?.ID;

        public NetworkInformationViewModel SelectedNetwork
        {
            get => _selectedNetwork;
            set => SetProperty(ref _selectedNetwork, value, nameof(SelectedNetwork));
        }

        public DeviceSetupContext(IViewModelFactory viewModelFactory)
        {
            this.viewModelFactory = viewModelFactory;
        }

        public void Dispose()
        {
            if (DeviceVM != null)
            {
                viewModelFactory.Destroy(DeviceVM);
            }
        }

        /// <summary>
        /// The old view model is destroyed and DeviceVM is set to null through the setter before a
        /// new one is created, so DeviceVM is briefly null. Passing null just clears it. Example:
        /// replacing device A with device B first assigns null, then B's new view model.
        /// </summary>
        public void ReplaceDeviceVM(DeviceModel device)
        {
            if (DeviceVM != null)
            {
                viewModelFactory.Destroy(DeviceVM);
                DeviceVM = null;
            }

            if (device != null)
            {
                DeviceVM = viewModelFactory.CreateDeviceViewModel(device);
            }
        }
    }
}
