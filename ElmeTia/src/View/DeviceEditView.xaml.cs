using System.Windows;

using ElmeTia.ViewModel;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for DeviceEditView.xaml
    /// </summary>
    public partial class DeviceEditView : Window, IDeviceEditView {
        /// <summary>
        /// The given view model is used as is and is not destroyed here, unlike in MachineEditView.
        /// </summary>
        public DeviceEditView(IDeviceEditViewModel viewModel) {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Displays window using <see cref="Window.ShowDialog()" />
        /// </summary>
        public void ShowWindow() {
            ShowDialog();
        }
    }
}
