/*
 * Checks the proxy and network-adapter values from a settings form and stores them in the settings
 * provider. It then reports through CommandCompleted whether they were accepted: true normally,
 * and false when the proxy address and port can't form a URI.
 */
using System;
using ElmeTia.Model;
using ElmeTia.Utilities;
using DraneZa;

namespace ElmeTia.ViewModel.Commands
{
    public class ApplyApplicationSettingsCommand : CallbackRelayCommand<ApplicationSettingsValues>
    {
        private readonly IApplicationSettingsProvider settingsProvider;

        public ApplyApplicationSettingsCommand(IApplicationSettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider;
            execute = Apply;
        }

        private void Apply(ApplicationSettingsValues values)
        {
            if (!values.UseDefaultProxySettings)
            {
                if (values.UseProxyServer)
                {
                    try
                    {
                        // The Uri is built only to check "Address:Port". A malformed pair throws
                        // before either value is stored, so the provider never holds a new address
                        // with an old port.
                        _ = new Uri($"{values.Address}:{values.Port}");
                        settingsProvider.ProxyAddress = values.Address;
                        settingsProvider.ProxyPort = values.Port;
                    }
                    catch (UriFormatException ex)
                    {
                        MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_INVALID_PROXY_SETTINGS, ex.Message));
                        // Returning here after reporting false means nothing is saved, including
                        // the default-proxy flag and the adapter.
                        NotifyCommandCompleted(false);
                        return;
                    }
                }

                // UseProxyServer is stored only when default proxy settings are off.
                settingsProvider.UseProxyServer = values.UseProxyServer;
            }
            settingsProvider.UseDefaultProxySettings = values.UseDefaultProxySettings;

            // A null adapter leaves the stored adapter description as it was.
            if (values.Adapter != null)
            {
                settingsProvider.SelectedAdapterDescription = values.Adapter.Description;
            }

            NotifyCommandCompleted(true);
        }
    }
}
