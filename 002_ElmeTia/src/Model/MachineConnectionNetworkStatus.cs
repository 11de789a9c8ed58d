namespace ElmeTia.Model
{
    /// <summary>
    /// Connection state of a device or machine. The design software receives it as an int.
    /// </summary>
    public enum MachineConnectionNetworkStatus
    {
        NoConnection,
        Searching,
        Disconnected,
        Connected,
        NotReady,
        Ready
    }
}
