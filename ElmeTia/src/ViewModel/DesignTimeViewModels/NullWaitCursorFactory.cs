using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    /// <summary>
    /// Makes wait cursors that change nothing, for view models built in the designer.
    /// </summary>
    public class NullWaitCursorFactory : IWaitCursorFactory
    {
        public IWaitCursor CreateWaitCursor()
        {
            return new NullWaitCursor();
        }

        private class NullWaitCursor : IWaitCursor
        {
            public void Dispose() { }
        }
    }
}
