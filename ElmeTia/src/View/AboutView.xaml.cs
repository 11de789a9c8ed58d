/*
 * Modal about window that binds its XAML to the injected view model and hands hyperlink clicks to
 * that model's OpenLinkCommand.
 */
using ElmeTia.ViewModel;
using System.Windows;
using System.Windows.Documents;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : Window, IAboutView
	{
		private readonly IAboutViewModel viewModel;

		public AboutView( IAboutViewModel viewModel )
		{
			InitializeComponent();
			this.viewModel = viewModel;
			DataContext = viewModel;
		}

		public void ShowWindow()
		{
			ShowDialog();
		}

		/// <summary>
		/// Passes the link's NavigateUri as the command parameter, and does nothing when CanExecute
		/// refuses it.
		/// </summary>
		private void Hyperlink_Click( object sender, RoutedEventArgs e )
		{
			if (sender is Hyperlink link)
			{
				if (viewModel.OpenLinkCommand.CanExecute(link.NavigateUri))
				{
					viewModel.OpenLinkCommand.Execute(link.NavigateUri);
				}
			}
		}
	}
}
