using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for ConnectToMachinePage.xaml
	/// </summary>
	public partial class ConnectToMachinePage : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is assigned here.
        /// </summary>
        public ConnectToMachinePage()
        {
            InitializeComponent();
        }
    }
}
