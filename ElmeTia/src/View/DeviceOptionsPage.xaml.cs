using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for DeviceOptionsPage.xaml
	/// </summary>
	public partial class DeviceOptionsPage : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is assigned here.
        /// </summary>
        public DeviceOptionsPage()
        {
            InitializeComponent();
        }
    }
}
