/*
 * Modal settings window whose XAML bindings read the injected view model, set as DataContext;
 * ShowWindow blocks until the dialog closes.
 */
using ElmeTia.ViewModel;
using System.Windows;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for ApplicationSettingsView.xaml
	/// </summary>
	public partial class ApplicationSettingsView : Window, IApplicationSettingsView
	{
		public ApplicationSettingsView( IApplicationSettingsViewModel viewModel )
		{
			InitializeComponent();
			this.DataContext = viewModel;
		}

		#region IApplicationSettingsView implementation

		public void ShowWindow()
		{
			ShowDialog();
		}

		#endregion
	}
}
