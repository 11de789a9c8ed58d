/*
 * Only loads the layout defined in its markup; the constructor adds no behaviour and sets no data
 * context.
 */
using ElmeTia.ViewModel;

using System.Windows;
using System.Windows.Controls;

namespace ElmeTia.View {
	/// <summary>
	/// Interaction logic for DesignOptionsView.xaml
	/// </summary>
	public partial class DesignOptionsView : UserControl
    {
        public DesignOptionsView()
        {
            InitializeComponent();
        }
    }
}
