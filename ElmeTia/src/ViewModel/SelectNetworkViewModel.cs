/*
 * Lists the Wi-Fi networks reported by the setup context's device and mirrors the selected one
 * into the context's SelectedNetwork. The list is rebuilt whenever the context gets a non-null
 * DeviceVM, and each network view model is watched for IsSelected changes. Dispose clears the
 * list. CanSubmit depends only on the context having a selected network, which can also be set
 * from elsewhere.
 */
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElmeTia.ViewModel
{
    public sealed class SelectNetworkViewModel : ObservableObject, ISelectNetworkViewModel
    {
        private readonly IDeviceSetupContext deviceSetupContext;
        private readonly IDeviceCommandFactory commandFactory;
        private readonly IWaitCursorFactory waitCursorFactory;

        public bool CanSubmit => deviceSetupContext.SelectedNetwork != null;

        public IDeviceViewModel DeviceVM => deviceSetupContext.DeviceVM;

        public ObservableCollection<NetworkInformationViewModel> Networks { get; }

        public SelectNetworkViewModel(IDeviceSetupContext deviceSetupContext, IDeviceCommandFactory commandFactory, IWaitCursorFactory waitCursorFactory)
        {
            this.commandFactory = commandFactory;
            this.waitCursorFactory = waitCursorFactory;
            this.deviceSetupContext = deviceSetupContext;

            deviceSetupContext.PropertyChanged += DeviceSetupContext_PropertyChanged;

            Networks = new ObservableCollection<NetworkInformationViewModel>();
            // With no device yet, the list stays empty until the context raises a DeviceVM change.
            if (deviceSetupContext.DeviceVM != null)
            {
                RefreshNetworkList();
            }
        }

        public void Dispose()
        {
            deviceSetupContext.PropertyChanged -= DeviceSetupContext_PropertyChanged;
            ClearNetworks();
        }

        /// <summary>
        /// Clearing also resets the context's SelectedNetwork, so a previously chosen network does
        /// not outlive its list entry.
        /// </summary>
        private void ClearNetworks()
        {
            foreach (var networkVM in Networks)
            {
                networkVM.PropertyChanged -= Network_PropertyChanged;
            }
            Networks.Clear();
            deviceSetupContext.SelectedNetwork = null;
        }

        private void RefreshNetworkList()
        {
            ClearNetworks();

            if (DeviceVM == null)
            {
                return;
            }

            // The wait cursor covers only the device query and the list building, and the using
            // block disposes it even if the query throws.
            using (waitCursorFactory.CreateWaitCursor())
            {
                foreach (var network in DeviceVM.GetAvailableNetworks(commandFactory))
                {
                    // SSIDs arrive hex-encoded and are decoded for display. Each auth string maps
                    // to one security type, giving the network's choices.
                    var ssid = IOUtils.DecodeHexString(network.ssid);
                    var security = network.auth.Select((authString) => WifiUtils.StringToSecurityType(authString));
                    var networkVM = new NetworkInformationViewModel(ssid, security.ToArray());
                    networkVM.PropertyChanged += Network_PropertyChanged;
                    Networks.Add(networkVM);
                }
            }

            // Select the first network if no network is currently selected
            if (!Networks.Any((networkVM) => networkVM.IsSelected) && Networks.Any())
            {
                // The handler was attached when the entry was added, so setting IsSelected also
                // stores this network in the context and raises CanSubmit.
                Networks.First().IsSelected = true;
            }
        }

        private void Network_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NetworkInformationViewModel.IsSelected))
            {
                return;
            }

            // Deselecting a network does not clear the context selection; only a network that
            // becomes selected is written to it.
            if (sender is NetworkInformationViewModel network && network.IsSelected)
            {
                deviceSetupContext.SelectedNetwork = network;
            }

            RaisePropertyChangedEvent(nameof(CanSubmit));
        }

        private void DeviceSetupContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The custom network is set on the context directly, not through a listed network.
            if (e.PropertyName == nameof(IDeviceSetupContext.SelectedNetwork))
            {
                RaisePropertyChangedEvent(nameof(CanSubmit));
            }
            // A change to a null DeviceVM is ignored, so the current list stays until a new device
            // arrives.
            if (e.PropertyName == nameof(IDeviceSetupContext.DeviceVM) && deviceSetupContext.DeviceVM != null)
            {
                RefreshNetworkList();
            }
        }
    }
}
