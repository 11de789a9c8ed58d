/*
 * Backs the Wi-Fi settings view for the selected device. It starts with a one-entry list for the
 * device's current network and fetches the device's full network list only the first time the list
 * is opened. The entry for the current SSID is marked and becomes ChosenNetwork, and its security
 * type is kept as the baseline that CanApplyChanges compares against. ApplyChanges sends the
 * chosen settings as two relay commands in sequence.
 */
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using DraneZa;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ElmeTia.ViewModel
{
    public sealed class WifiSettingsViewModel : ObservableObject, IWifiSettingsViewModel
    {
        [ExcludeFromCodeCoverage]
        public IDeviceViewModel DeviceVM { get; }

        [ExcludeFromCodeCoverage]
        public NetworkInformationViewModel ChosenNetwork
        {
            get => _chosenNetwork;
            set => SetProperty(ref _chosenNetwork, value);
        }
        [ExcludeFromCodeCoverage]
        public ObservableCollection<NetworkInformationViewModel> Networks { get; }

        private readonly IDeviceCommandFactory commandFactory;
        private readonly IRelayCommandManager relayCommandManager;

        private NetworkInformationViewModel _chosenNetwork;
        private WifiAuth _securityType;
        private bool _networkListLoaded;

        public WifiSettingsViewModel(IDeviceSelectionHandler deviceSelectionHandler, IDeviceCommandFactory commandFactory, IRelayCommandManager relayCommandManager)
        {
            this.DeviceVM = deviceSelectionHandler.SelectedDevice;
            this.relayCommandManager = relayCommandManager;
            this.commandFactory = commandFactory;
            _networkListLoaded = false;
            Networks = new ObservableCollection<NetworkInformationViewModel>();
            // Seeding the list with the current network lets the view show a selection before any
            // device query is made.
            InitNetworkList();
        }

        private void InitNetworkList()
        {
            NetworkInformationViewModel network = new NetworkInformationViewModel(DeviceVM.NetworkSSID, DeviceVM.SecurityType);
            network.SelectedSecurityType = DeviceVM.SecurityType;
            network.IsSelected = true;
            // The connected label is appended to DisplaySSID only, so comparisons use EditableSSID
            // and not this display text.
            network.DisplaySSID += ResManager.GetString(StrKeys.IDS_WIFI_CONNECTED_LABEL);
            ChosenNetwork = network;
            // This is the baseline security type that CanApplyChanges compares against to detect a
            // change.
            _securityType = network.SelectedSecurityType;
            Networks.Add(network);
        }

        private void LoadNetworkList()
        {
            Networks.Clear();
            var encodedNetworks = DeviceVM.GetAvailableNetworks(commandFactory);
            // An empty result puts back the seeded current-network entry, and the loop below then
            // adds nothing.
            if (!encodedNetworks.Any())
            {
                InitNetworkList();
            }
            foreach (WifiNetworkData networkData in encodedNetworks)
            {
                // Each SSID arrives hex-encoded and each auth string is converted to a WifiAuth,
                // so one network can offer several security types.
                string ssid = IOUtils.DecodeHexString(networkData.ssid);
                IEnumerable<WifiAuth> auths = networkData.auth.Select(authString => WifiUtils.StringToSecurityType(authString));
                NetworkInformationViewModel network = new NetworkInformationViewModel(ssid, auths.ToArray());

                // The entry whose decoded SSID equals the device's current SSID replaces the
                // seeded selection and resets the security baseline.
                if (ssid == DeviceVM.NetworkSSID)
                {
                    network.DisplaySSID += ResManager.GetString(StrKeys.IDS_WIFI_CONNECTED_LABEL);
                    network.IsSelected = true;
                    ChosenNetwork = network;
                    _securityType = network.SelectedSecurityType;
                }
                Networks.Add(network);
            }
            // The flag is set even when the device returned no networks, so the list is not
            // fetched again for the life of this view model.
            _networkListLoaded = true;
        }

        public bool CanApplyChanges()
        {
            // Returns false when nothing is chosen. Otherwise it returns true if the SSID, the
            // security type or any credential text differs from the current settings. For example,
            // the same SSID and security type with empty user name and password gives false, and
            // typing one password character gives true.
            return ChosenNetwork != null &&
                   ((!DeviceVM.Model.NetworkSSID.Equals(ChosenNetwork.EditableSSID)) ||
                   (ChosenNetwork.SelectedSecurityType != _securityType) ||
                   ChosenNetwork.UserName.Length > 0 ||
                   ChosenNetwork.Password.Length > 0);
        }

        public bool ApplyChanges()
        {
            WifiConfigValues wifiConfig = new WifiConfigValues(DeviceVM, ChosenNetwork);

            DeviceWifiConfigValues deviceWifiConfig = new DeviceWifiConfigValues(ChosenNetwork.EditableSSID, ChosenNetwork.SelectedSecurityType, DeviceVM);

            // The && short-circuits, so the Wi-Fi config command runs only when the edit command
            // returned true, and the result is true only if both succeed.
            return relayCommandManager.RunCallbackCommand<ApplyEditWifiConfigCommand, DeviceWifiConfigValues>(deviceWifiConfig) &&
                relayCommandManager.RunCallbackCommand<ApplyWifiConfigCommand, WifiConfigValues>(wifiConfig);
        }

        public void OnNetworkListOpened()
        {
            // Only the first opening loads from the device, and later openings keep the list
            // already shown.
            if (!_networkListLoaded)
            {
                LoadNetworkList();
            }
        }
    }
}
