namespace ElmeTia.Model.Interop
{
    /// <summary>
    /// Result codes of the native engine.
    /// </summary>
    public enum InteropError : uint
    {
        INTEROP_NO_ERROR = 0,
        INTEROP_E_FILE_CHECKSUM_MISMATCH,
        INTEROP_E_DEVICE_LIC_DISABLED,
        INTEROP_E_DEVICE_LIC_NO_CONNECTION,
        INTEROP_E_INVALID_BASIC_AUTH_CREDENTIALS
    }
}
