using System.Windows.Controls;

namespace ElmeTia.View
{
    /// <summary>
    /// The memory size part of the storage tab. Its DataContext, an IMemorySizeViewModel, comes
    /// from the storage tab.
    /// </summary>
    public partial class MemorySizeView : UserControl
    {
        public MemorySizeView()
        {
            InitializeComponent();
        }
    }
}
