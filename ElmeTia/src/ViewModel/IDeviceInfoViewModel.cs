/*
 * Disposable view model exposing boolean CanApplyChanges and ApplyChanges methods.
 */
using System;

namespace ElmeTia.ViewModel
{
    public interface IDeviceInfoViewModel : IViewModel, IDisposable
    {
        bool CanApplyChanges();
        bool ApplyChanges();
    }
}
