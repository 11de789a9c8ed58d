/*
 * Represents a user-entered network. Its SSID starts empty and editable, its display label comes
 * from resources, and every WifiAuth value is offered as a security choice.
 */
using ElmeTia.Model;
using DraneZa;
using System;

namespace ElmeTia.ViewModel
{
    public class CustomNetworkInformationViewModel : NetworkInformationViewModel
    {
        public CustomNetworkInformationViewModel() : base(string.Empty, GetWifiAuthTypes())
        {
            IsSSIDEditable = true;
            DisplaySSID = ResManager.GetString(StrKeys.IDS_ADD_WIRELESS_NETWORK);
            IsCustom = true;
        }

        private static WifiAuth[] GetWifiAuthTypes()
        {
            return (WifiAuth[])Enum.GetValues(typeof(WifiAuth));
        }
    }
}
