namespace ElmeTia.View
{
    /// <summary>
    /// About window, opened by OpenWindowCommand.
    /// </summary>
    public interface IAboutView : IView
    {
    }
}
