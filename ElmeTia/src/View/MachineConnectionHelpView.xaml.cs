using System.Windows;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// Explains how machines join the network so that the add-machine window finds them.
    /// </summary>
    public partial class MachineConnectionHelpView : Window, IMachineConnectionHelpView
    {
        public MachineConnectionHelpView(IMachineConnectionHelpViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Displays window using <see cref="Window.ShowDialog()" />
        /// </summary>
        public void ShowWindow()
        {
            ShowDialog();
        }
    }
}
