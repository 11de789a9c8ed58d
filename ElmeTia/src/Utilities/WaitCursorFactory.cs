namespace ElmeTia.Utilities;

/// <summary>
/// Waiting cursor factory
/// </summary>
public class WaitCursorFactory : IWaitCursorFactory
{
    /// <summary>
    /// Creates the wait cursor.
    /// </summary>
    /// <returns></returns>
    public IWaitCursor CreateWaitCursor()
    {
        // Note: this has to be a completely new object every time, as the wait-cursor is disposable
        return new WaitCursor();
    }
}
