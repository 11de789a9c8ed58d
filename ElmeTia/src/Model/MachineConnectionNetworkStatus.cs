namespace ElmeTia.Model
{
    /// <summary>
    /// Connection state of a device or machine. The design software receives it as an int.
    /// A device's NotReady and Ready are the same states as Disconnected and Connected.
    /// </summary>
    public enum MachineConnectionNetworkStatus
    {
        NoConnection,
        Searching,
        Disconnected,
        Connected,
        NotReady = Disconnected,
        Ready = Connected
    }
}
