namespace ElmeTia.Utilities
{
    /// <summary>
    /// Provides an API for creating IWaitCursors on the application's UI thread.
    /// </summary>
    public interface IWaitCursorFactory
    {
        /// <summary>
        /// Creates an IWaitCursor.
        /// </summary>
        /// <returns>A valid IWaitCursor.</returns>
        IWaitCursor CreateWaitCursor();
    }
}
