namespace ElmeTia.Model
{
    /// <summary>
    /// Kind of connection target. Its int value is passed to the native engine.
    /// </summary>
    public enum MachineConnectionType
    {
        EmbroideryConnectDevice,
        BrotherMachine,
        HappyMachine
    }
}
