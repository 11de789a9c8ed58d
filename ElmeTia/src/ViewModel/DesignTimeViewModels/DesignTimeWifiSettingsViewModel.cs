/*
 * Design-time Wi-Fi settings with an empty network list and one chosen WPA2 network that has a
 * preset editable SSID and a hidden password.
 */
using ElmeTia.Model;
using System.Collections.Generic;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeWifiSettingsViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }

        public NetworkInformationViewModel ChosenNetwork { get; set; }

        public List<NetworkInformationViewModel> Networks { get; set; }

        public DesignTimeWifiSettingsViewModel()
        {
            Networks = new List<NetworkInformationViewModel>();
            ChosenNetwork = new NetworkInformationViewModel("Ixsara Wifi", new[] { WifiAuth.WPA2 })
            {
                EditableSSID = "Ixsara Wifi",
                ShowPassword = false,
                Password = "Test!"
            };
        }
    }
}
