/*
 * Sends a chosen Wi-Fi network to a device. It builds a WifiConfigData from the
 * NetworkInformationViewModel in WifiConfigValues, then sends three device commands: register
 * listener, update time and update Wi-Fi. All of this runs under a single wait cursor. Any
 * exception shows an error box and reports failure through NotifyCommandCompleted(false). Success
 * is reported only after all three commands ran.
 */
using System;
using System.Net;
using ElmeTia.Logging;
using DraneZa;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;
using ElmeTia.Model.DeviceDiscovery;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
    public class ApplyWifiConfigCommand : CallbackRelayCommand<WifiConfigValues>
    {
        private readonly INetworkAdapterManager adapterManager;

        private readonly IDeviceCommandFactory commandFactory;

        private readonly IWaitCursorFactory waitCursorFactory;

        public ApplyWifiConfigCommand(INetworkAdapterManager adapterManager,
                                      IDeviceCommandFactory commandFactory,
                                      IWaitCursorFactory waitCursorFactory)
        {
            this.adapterManager = adapterManager;
            this.commandFactory = commandFactory;
            this.waitCursorFactory = waitCursorFactory;
            // The command can run only when HasParam allows it, so ApplyWifiConfig reads values
            // and its NetworkConfig without further checks.
            canExecute = HasParam;
            execute = ApplyWifiConfig;
        }

        private void ApplyWifiConfig(WifiConfigValues values)
        {
            using (waitCursorFactory.CreateWaitCursor())
            {
                NetworkInformationViewModel selectedNetwork = values.NetworkConfig;
                // The SSID is sent hex-encoded through IOUtils.EncodeHexString. The passphrase is
                // empty for networks that need no password. DHCP is always requested and
                // abortOnNotFound is always false.
                WifiConfigData wifiData = new WifiConfigData
                {
                    hidden = values.NetworkConfig.Hidden,
                    ssid = IOUtils.EncodeHexString(selectedNetwork.EditableSSID),
                    passphrase = selectedNetwork.RequiresPassword ? selectedNetwork.Password : string.Empty,
                    auth = WifiUtils.SecurityTypeToString(selectedNetwork.SelectedSecurityType),
                    abortOnNotFound = false,
                    ipv4 = new WifiConfigData.IPv4Options { dhcp = true }
                };

                // WPA Enterprise replaces the auth string with "EAP" and adds PEAP settings. The
                // user name fills both identity and anonymous_identity, and the same Password
                // field is used.
                if (selectedNetwork.SelectedSecurityType == WifiAuth.WPAEnterprise)
                {
                    wifiData.auth = "EAP";
                    wifiData.eap = new WifiConfigData.EAPOptions
                    {
                        identity = selectedNetwork.UserName,
                        anonymous_identity = selectedNetwork.UserName,
                        password = selectedNetwork.Password,
                        key_mgmt = "WPA-EAP",
                        eap = "PEAP"
                    };
                }

                DeviceModel deviceModel = values.DeviceVM.Model;

                try
                {
                    // The IP comes from the adapter the manager picks for this device and SSID. It
                    // is fetched inside the try, so its exceptions reach the general catch below.
                    string currentIPAddress = adapterManager.GetBestAdapterIPForDevice(deviceModel, selectedNetwork.EditableSSID);
                    WrappedWifiConfigData wrappedConfigData = new WrappedWifiConfigData
                    {
                        wifi = wifiData
                    };
                    IDeviceCommand updateWifiCommand = commandFactory.MakeUpdateWifi(deviceModel, wrappedConfigData);
                    IDeviceCommand registerListenerCommand = commandFactory.MakeRegisterListener(deviceModel, currentIPAddress);
                    IDeviceCommand updateTimeCommand = commandFactory.MakeUpdateTime(deviceModel);
                    // The commands run in this order: listener, time, Wi-Fi. When one throws, the
                    // ones after it are not sent.
                    registerListenerCommand.Execute(true);
                    updateTimeCommand.Execute(true);
                    updateWifiCommand.Execute(true);
                }
                catch (HttpException e)
                {
                    // A 503 status shows the localized "connection unavailable" text. Any other
                    // status shows only its number, for example 404 as "404".
                    string errorMessage = e.StatusCode == HttpStatusCode.ServiceUnavailable ? ResManager.GetString(StrKeys.IDS_DEVICE_CONNECTION_UNAVAILABLE) : ((int)e.StatusCode).ToString();
                    Log.Exception(e, "Failed to apply Wifi configuration");
                    MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_WIFI_CHANGES_FAILED, errorMessage));
                    NotifyCommandCompleted(false);
                    return;
                }
                catch (Exception e)
                {
                    Log.Exception(e, "Failed to apply Wifi configuration");
                    MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_WIFI_CHANGES_FAILED, e.Message));
                    NotifyCommandCompleted(false);
                    return;
                }

                // wifiData.ssid holds the hex-encoded form, so the log shows that rather than the
                // typed SSID.
                Log.Info($"Applied wifi config for device (Tag {deviceModel.ID}): SSID = {wifiData.ssid}, Authentication = {wifiData.auth}");

                NotifyCommandCompleted(true);
            }
        }
    }
}
