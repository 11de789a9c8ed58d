namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// Device logger level, sent as an int.
    /// </summary>
    public enum LogLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Debug
    }

    /// <summary>
    /// Security level the device reports in its info.
    /// </summary>
    public enum SecurityLevel
    {
        userAccess,
        rootAccess
    }
}
