using System;
using System.Windows.Controls;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// The Wi-Fi tab of the device edit window. Its DataContext, an IWifiSettingsViewModel, comes
    /// from the edit window.
    /// </summary>
    public partial class WifiSettingsView : UserControl
    {
        public WifiSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model scans the device the first time the list opens.
        /// </summary>
        private void NetworkListOpened(object sender, EventArgs e)
        {
            (DataContext as IWifiSettingsViewModel)?.OnNetworkListOpened();
        }
    }
}
