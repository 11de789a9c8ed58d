using System.Windows;

using ElmeTia.ViewModel;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for MachineEditView.xaml
    /// </summary>
    public partial class MachineEditView : Window, IMachineEditView {
        /// <summary>
        /// The edit view model is created from the given connection by the factory, so this view
        /// owns it until Dispose.
        /// </summary>
        public MachineEditView(IMachineConnectionViewModel machineVM, IViewModelFactory viewModelFactory) {
            this.viewModelFactory = viewModelFactory;
            // a bit convoluted, but need to do some initialisation
            // before we can set the DataContext in InitializeComponent().
            this.viewModel = viewModelFactory.CreateViewModel<IMachineEditViewModel>(machineVM);
            InitializeComponent();
            DataContext = this.viewModel;
        }

        /// <summary>
        /// Frees resources held by this view's children views prior to ViewModel destruction
        /// </summary>
        public void Dispose() {
            // Releases the view model through the same factory that created it.
            this.viewModelFactory.Destroy(this.viewModel);
        }

        /// <summary>
        /// Displays window using <see cref="Window.ShowDialog()" />
        /// </summary>
        public void ShowWindow() {
            ShowDialog();
        }

        private readonly IViewModelFactory viewModelFactory;
        private readonly IViewModel viewModel;
    }
}
