using System.Windows;
using System.Windows.Controls;
using DraneZa;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// File manager for the selected device's designs.
    /// </summary>
    public partial class ManageDeviceDesignsView : Window, IManageDeviceDesignsView
    {
        private readonly IManageDeviceDesignsViewModel viewModel;

        public ManageDeviceDesignsView(IManageDeviceDesignsViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            Title = ResManager.GetFormattedString(StrKeys.IDS_MANAGE_DESIGNS_TITLE_FORMAT, viewModel.Device.Name);
            DataContext = viewModel;
        }

        /// <summary>
        /// Modal, so the caller is blocked until the window closes.
        /// </summary>
        public void ShowWindow()
        {
            ShowDialog();
        }

        /// <summary>
        /// When a rename starts, the box takes the focus and its text is selected through the view
        /// model's TextBoxFocusedCommand.
        /// </summary>
        private void EditBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox textBox && (bool)e.NewValue)
            {
                textBox.Focus();
                if (viewModel.TextBoxFocusedCommand.CanExecute(textBox))
                {
                    viewModel.TextBoxFocusedCommand.Execute(textBox);
                }
            }
        }
    }
}
