using System.Windows.Controls;

namespace ElmeTia.View
{
    /// <summary>
    /// Design queue tab of the main window; its DataContext is the IManageDesignQueueViewModel.
    /// </summary>
    public partial class ManageDesignQueueTab : UserControl
    {
        public ManageDesignQueueTab()
        {
            InitializeComponent();
        }
    }
}
