namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Holds one selected device, and assigning SelectedDevice replaces any earlier selection.
    /// </summary>
    public interface IDeviceSelectionHandler
    {
        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        IDeviceViewModel SelectedDevice { get; set; }
    }
}
