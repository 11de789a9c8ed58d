using System;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Used to wrap the WPF dispatcher for UI thread invoking.
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Invokes the provided action on the UI thread.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        void Invoke(Action action);

        /// <summary>
        /// Invokes the provided callback on the UI thread.
        /// </summary>
        /// <typeparam name="T">The type of the return of the callback.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <returns>The value returned by the callback.</returns>
        T Invoke<T>(Func<T> callback);
    }
}
