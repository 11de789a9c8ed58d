using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for ConnectToWiFiPage.xaml
	/// </summary>
	public partial class ConnectToWiFiPage : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class sets no DataContext.
        /// </summary>
        public ConnectToWiFiPage()
        {
            InitializeComponent();
        }
    }
}
