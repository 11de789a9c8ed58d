using System;
using System.ComponentModel;
using ElmeTia.Model;
using ElmeTia.View;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// API for initialising windows.
    /// </summary>
    public interface IViewFactory : IDisposable
    {
        /// <summary>
        /// Creates a view, presumably for all of the other view types. Realistically this just allows
        /// for the creation of windows.
        /// </summary>
        /// <typeparam name="T">The view type.</typeparam>
        /// <returns>The created view of type T.</returns>
        T CreateView<T>() where T : IView;

        /// <summary>
        /// Creates a view using the associated view model. This will likely mean setting the device to focus
        /// when creating the view.
        /// </summary>
        /// <typeparam name="T">The view type.</typeparam>
        /// <param name="machineVM"></param>
        /// <returns>The created view of type T.</returns>
        T CreateView<T>(IMachineConnectionViewModel machineVM);

        /// <summary>
        /// Destroys the provided view. Performs necessary cleanup.
        /// </summary>
        /// <typeparam name="T">The view type.</typeparam>
        /// <param name="view">The view to destroy.</param>
        void DestroyView<T>(T view) where T : IView;

        /// <summary>
        /// canCancel defaults to false and isIndeterminate defaults to true. A call that passes
        /// only the first three arguments therefore gives a progress view that cannot be cancelled
        /// and shows no measured progress. The work itself runs as a DoWorkEventHandler.
        /// </summary>
        IModalProgressView CreateModalProgressView(string description, string title, DoWorkEventHandler workerAction, bool canCancel = false, bool isIndeterminate = true);
        /// <summary>
        /// Progress view tied to one device by ID, with no worker delegate or cancel option in its
        /// signature.
        /// </summary>
        IUpdatingProgressView CreateUpdatingProgressView(string description, string title, string updatingDeviceID);
    }
}
