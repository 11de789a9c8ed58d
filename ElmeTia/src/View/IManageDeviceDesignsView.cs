namespace ElmeTia.View
{
    /// <summary>
    /// File manager for the selected device's designs, opened by OpenManageDesignsCommand.
    /// </summary>
    public interface IManageDeviceDesignsView : IView
    {
    }
}
