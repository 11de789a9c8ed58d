using System.Windows.Controls;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for BootDevicePage.xaml
	/// </summary>
	public partial class BootDevicePage : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML markup through InitializeComponent.
		/// </summary>
		public BootDevicePage()
		{
			this.InitializeComponent();
		}
	}
}
