namespace ElmeTia.View
{
    /// <summary>
    /// Machine connection help window, opened by OpenWindowCommand.
    /// </summary>
    public interface IMachineConnectionHelpView : IView
    {
    }
}
