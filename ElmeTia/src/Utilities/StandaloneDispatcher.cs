/*
 * Dispatcher that runs each callback synchronously on the calling thread, with no thread switch.
 */
using System;

namespace ElmeTia.Utilities
{
    public class StandaloneDispatcher : IDispatcher
    {
        public void Invoke(Action action)
        {
            action();
        }

        public T Invoke<T>(Func<T> callback)
        {
            return callback();
        }
    }
}
