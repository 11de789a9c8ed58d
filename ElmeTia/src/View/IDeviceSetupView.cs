namespace ElmeTia.View
{
    /// <summary>
    /// Add-device wizard, opened by OpenWindowCommand.
    /// </summary>
    public interface IDeviceSetupView : IView
    {
    }
}
