namespace ElmeTia.View
{
    /// <summary>
    /// Add-machine window, opened by OpenWindowCommand.
    /// </summary>
    public interface IMachineSetupView : IView
    {
    }
}
