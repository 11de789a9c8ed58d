using System;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Shows the wait cursor until disposed.
    /// </summary>
    public interface IWaitCursor : IDisposable
    {
    }
}
