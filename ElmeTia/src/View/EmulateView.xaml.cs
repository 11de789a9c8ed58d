using ElmeTia.ViewModel;

using System.Windows;
using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for EmulateView.xaml
	/// </summary>
	public partial class EmulateView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class sets no DataContext.
        /// </summary>
        public EmulateView()
        {
            InitializeComponent();
        }
    }
}
