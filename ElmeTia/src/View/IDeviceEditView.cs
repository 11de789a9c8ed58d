namespace ElmeTia.View
{
    /// <summary>
    /// Edit window for the selected device, opened by EditDeviceCommand.
    /// </summary>
    public interface IDeviceEditView : IView
    {
    }
}
