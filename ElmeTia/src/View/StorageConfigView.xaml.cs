using System.Windows.Controls;

namespace ElmeTia.View
{
    /// <summary>
    /// The storage tab of the device edit window: memory size and USB emulation. Its DataContext,
    /// an IStorageConfigViewModel, comes from the edit window.
    /// </summary>
    public partial class StorageConfigView : UserControl
    {
        public StorageConfigView()
        {
            InitializeComponent();
        }
    }
}
