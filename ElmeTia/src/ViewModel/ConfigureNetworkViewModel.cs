/*
 * Checks that the network chosen during device setup can be submitted. The view model mirrors the
 * setup context's SelectedNetwork into Network and moves its PropertyChanged subscription whenever
 * that selection changes. CanSubmit is recomputed from the SSID, password and user name fields.
 * Edits to those fields, or to the security type, raise CanSubmit again so bindings refresh.
 */
using ElmeTia.ViewModel.Commands;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    public sealed class ConfigureNetworkViewModel : ObservableObject, IConfigureNetworkViewModel
    {
        private readonly IDeviceSetupContext deviceSetupContext;

        private NetworkInformationViewModel _network;

        public NetworkInformationViewModel Network
        {
            get => _network;
            // The subscription moves from the old network to the new one, so edits to a previously
            // selected network no longer raise CanSubmit. Assigning the same instance unsubscribes
            // and then resubscribes it once.
            private set
            {
                if (_network != null)
                {
                    _network.PropertyChanged -= NetworkPropertyChanged;
                }

                SetProperty(ref _network, value, nameof(Network));

                if (_network != null)
                {
                    _network.PropertyChanged += NetworkPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Computed on each read, so bindings only see a new value when one of the handlers below
        /// raises CanSubmit.
        /// </summary>
        public bool CanSubmit => IsNetworkValid();

        public ConfigureNetworkViewModel(IDeviceSetupContext deviceSetupContext)
        {
            this.deviceSetupContext = deviceSetupContext;
            Network = deviceSetupContext.SelectedNetwork;

            deviceSetupContext.PropertyChanged += DeviceSetupContextPropertyChanged;
        }

        public void Dispose()
        {
            deviceSetupContext.PropertyChanged -= DeviceSetupContextPropertyChanged;

            if (Network != null)
            {
                Network.PropertyChanged -= NetworkPropertyChanged;
            }
        }

        /// <summary>
        /// Password and user name are checked only when the network requires them. Example: SSID
        /// "Office" with RequiresPassword true and a password of only spaces gives false. The same
        /// SSID on a network needing neither is valid.
        /// </summary>
        private bool IsNetworkValid()
        {
            if (Network == null)
            {
                return false;
            }

            var ssidValid = !string.IsNullOrWhiteSpace(Network.EditableSSID);
            var passwordValid = Network.RequiresPassword ? !string.IsNullOrWhiteSpace(Network.Password) : true;
            var userNameValid = Network.RequiresUserName ? !string.IsNullOrWhiteSpace(Network.UserName) : true;

            return ssidValid && passwordValid && userNameValid;
        }

        private void DeviceSetupContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new selection replaces Network, which also moves the field subscription. CanSubmit
            // is raised because validity now depends on the new network.
            if (e.PropertyName == nameof(IDeviceSetupContext.SelectedNetwork))
            {
                Network = deviceSetupContext.SelectedNetwork;
                RaisePropertyChangedEvent(nameof(Network));
                RaisePropertyChangedEvent(nameof(CanSubmit));
            }
        }

        private void NetworkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NetworkInformationViewModel.EditableSSID) ||
                e.PropertyName == nameof(NetworkInformationViewModel.Password) ||
                e.PropertyName == nameof(NetworkInformationViewModel.UserName) ||
                e.PropertyName == nameof(NetworkInformationViewModel.SelectedSecurityType))
            {
                RaisePropertyChangedEvent(nameof(CanSubmit));
            }
        }
    }
}
