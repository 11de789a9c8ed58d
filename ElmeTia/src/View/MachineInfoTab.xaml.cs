using System.Windows.Controls;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for MachineInfoTab.xaml
	/// </summary>
	public partial class MachineInfoTab : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML markup through InitializeComponent.
		/// </summary>
		public MachineInfoTab()
		{
			InitializeComponent();
		}
	}
}
