// Stand-in for the maker's helper library (namespace Ixsara.Threading), written from this
// program's calls.
// Covers: STAThread(Action<object>), Start(object) and Join().
using System;
using System.Threading;

namespace Ixsara.Threading
{
    /// <summary>
    /// A thread in a single-threaded COM apartment, for work that needs one. Apartments exist on
    /// Windows only; elsewhere the thread simply runs.
    /// </summary>
    public sealed class STAThread
    {
        private readonly Thread thread;

        public STAThread(Action<object> start)
        {
            if (start == null)
            {
                throw new ArgumentNullException(nameof(start));
            }

            thread = new Thread(parameter => start(parameter));
            if (OperatingSystem.IsWindows())
            {
                thread.SetApartmentState(ApartmentState.STA);
            }
        }

        public void Start(object parameter) => thread.Start(parameter);

        public void Join() => thread.Join();
    }
}
