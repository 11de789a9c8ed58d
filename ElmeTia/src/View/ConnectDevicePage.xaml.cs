using System.Windows.Controls;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for ConnectDevicePage.xaml
    /// </summary>
    public partial class ConnectDevicePage : UserControl {
        /// <summary>
        /// Only loads the XAML; this class sets no DataContext.
        /// </summary>
        public ConnectDevicePage() {
            InitializeComponent();
        }
    }
}
