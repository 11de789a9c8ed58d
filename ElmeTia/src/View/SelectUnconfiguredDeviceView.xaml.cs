using System.Windows.Controls;

namespace ElmeTia.View
{
    /// <summary>
    /// The device setup step that lists the unconfigured devices connected over USB. Its
    /// DataContext, an ISelectUnconfiguredDeviceViewModel, comes from the setup wizard.
    /// </summary>
    public partial class SelectUnconfiguredDeviceView : UserControl
    {
        public SelectUnconfiguredDeviceView()
        {
            InitializeComponent();
        }
    }
}
