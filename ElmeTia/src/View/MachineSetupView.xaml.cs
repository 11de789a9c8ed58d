using ElmeTia.ViewModel;

using System.Windows;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for MachineSetupView.xaml
    /// </summary>
    public partial class MachineSetupView : Window, IMachineSetupView {
        /// <summary>
        /// The given view model is used directly; nothing in this class releases it.
        /// </summary>
        public MachineSetupView(IMachineSetupViewModel viewModel) {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Displays window using <see cref="Window.ShowDialog()" />
        /// </summary>
        public void ShowWindow() {
            // Blocks until the window closes.
            ShowDialog();
        }
    }
}
