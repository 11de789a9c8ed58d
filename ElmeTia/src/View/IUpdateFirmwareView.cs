namespace ElmeTia.View
{
    /// <summary>
    /// Firmware update window for the selected device, opened by OpenDeviceWindowCommand.
    /// </summary>
    public interface IUpdateFirmwareView : IView
    {
    }
}
