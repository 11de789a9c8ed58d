namespace ElmeTia.View
{
    /// <summary>
    /// The program's main window.
    /// </summary>
    public interface IMainWindow : IView
    {
    }
}
