using System;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Owners dispose this view model when done. Removal is reported through DeviceRemoved, not
    /// through a return value.
    /// </summary>
    public interface IDeleteDeviceViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// Raised when the device has been removed.
        /// </summary>
        event EventHandler DeviceRemoved;
    }
}
