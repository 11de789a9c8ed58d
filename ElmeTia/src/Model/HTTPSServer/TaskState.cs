namespace ElmeTia.Model.HTTPSServer
{
    /// <summary>
    /// State of a design software task; written as an int in the task XML.
    /// </summary>
    public enum TaskState
    {
        Unknown,
        PreparingTask,
        Uploading,
        Downloading,
        Succeeded,
        ServerError,
        FileExists,
        StorageFull,
        ConnectionBusy,
        FileAccessReady,
        MachineCommunicationError
    }

    /// <summary>
    /// API version of the design software's requests; passed as an int to the native engine.
    /// </summary>
    public enum HTTPAPIVersion
    {
        Invalid = 0,
        VER_01,
        VER_02,
        VER_03,
        VER_04
    }
}
