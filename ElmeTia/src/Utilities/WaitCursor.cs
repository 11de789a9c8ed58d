using System;
using System.Windows.Input;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Shows the wait cursor until disposed, then restores the previous cursor
    /// </summary>
    public class WaitCursor : IWaitCursor, IDisposable
    {
        /// <summary>
        /// The cursor that was active before the wait cursor was shown
        /// </summary>
        private readonly Cursor previousCursor;

        /// <summary>
        /// Initialises a new instance of the <see cref="WaitCursor"/> class.
        /// </summary>
        public WaitCursor()
        {
            // Saved before overriding, so nested wait cursors restore in the reverse order of
            // creation.
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Restores the previous cursor.
        /// </summary>
        public void Dispose()
        {
            // Restores rather than clears, so disposing an inner cursor leaves an outer one
            // showing.
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
