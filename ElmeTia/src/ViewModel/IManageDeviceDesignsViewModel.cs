using System;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Provides the API for the ManageDevicesView's ViewModel
    /// </summary>
    public interface IManageDeviceDesignsViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// Returns the concrete ManageDesignsDeviceViewModel, not an interface, so callers depend
        /// on that class.
        /// </summary>
        ManageDesignsDeviceViewModel Device { get; }

        /// <summary>
        /// Takes the TextBox whose text is selected when a rename starts.
        /// </summary>
        ICommand TextBoxFocusedCommand { get; }
    }
}
