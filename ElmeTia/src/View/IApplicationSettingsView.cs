namespace ElmeTia.View
{
    /// <summary>
    /// Application settings window, opened by OpenWindowCommand.
    /// </summary>
    public interface IApplicationSettingsView : IView
    {
    }
}
