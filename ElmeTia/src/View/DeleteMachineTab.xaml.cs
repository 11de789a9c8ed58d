using System.Windows.Controls;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for DeleteMachineTab.xaml
	/// </summary>
	public partial class DeleteMachineTab : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML markup through InitializeComponent.
		/// </summary>
		public DeleteMachineTab()
		{
			InitializeComponent();
		}
	}
}
