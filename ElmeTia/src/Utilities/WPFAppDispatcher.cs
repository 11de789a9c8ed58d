using System;
using System.Windows;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// WPF Application Dispatcher
    /// </summary>
    public class WPFAppDispatcher : IDispatcher
    {
        /// <summary>
        /// Invokes the specified action.
        /// </summary>
        /// <param name="action"></param>
        public void Invoke(Action action)
        {
            // Get the UI dispatcher off of the current application
            var dispatcher = Application.Current.Dispatcher;

            // If we are on the wrong thread then we need to invoke the action on this thread.
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Invokes the specified callback.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback"></param>
        /// <returns></returns>
        public T Invoke<T>(Func<T> callback)
        {
            // Get the UI dispatcher off of the current application
            var dispatcher = Application.Current.Dispatcher;

            // If we are on the wrong thread then we need to invoke the action on this thread.
            return dispatcher.Invoke<T>(callback);
        }
    }
}
