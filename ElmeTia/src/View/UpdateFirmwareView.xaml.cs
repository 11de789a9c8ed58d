using System.Windows;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// Firmware update window for the selected device.
    /// </summary>
    public partial class UpdateFirmwareView : Window, IUpdateFirmwareView
    {
        public UpdateFirmwareView(IUpdateFirmwareViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Modal, so the caller is blocked until the window closes.
        /// </summary>
        public void ShowWindow()
        {
            ShowDialog();
        }
    }
}
