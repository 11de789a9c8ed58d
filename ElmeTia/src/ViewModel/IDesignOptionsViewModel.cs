using System;

namespace ElmeTia.ViewModel
{
    public interface IDesignOptionsViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// Validity check paired with ApplyChanges, which must run before the DeviceModel is
        /// initialised.
        /// </summary>
        bool CanApplyChanges();

        /// <summary>
        /// Applies changes made in the device configuration window.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        /// <remarks>NB this must occur before the DeviceModel is initialised.</remarks>
        bool ApplyChanges();
    }
}
