using ElmeTia.ViewModel;

using System.Windows;
using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for DeviceInfoTab.xaml
	/// </summary>
	public partial class DeviceInfoTab : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class sets no DataContext.
        /// </summary>
        public DeviceInfoTab()
        {
            InitializeComponent();
        }
    }
}
