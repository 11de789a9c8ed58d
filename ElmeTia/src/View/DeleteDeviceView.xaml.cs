using System.Windows.Controls;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for DeleteDeviceView.xaml
    /// </summary>
    public partial class DeleteDeviceView : UserControl {
        /// <summary>
        /// Only loads the XAML; this class sets no DataContext.
        /// </summary>
        public DeleteDeviceView() {
            InitializeComponent();
        }
    }
}
