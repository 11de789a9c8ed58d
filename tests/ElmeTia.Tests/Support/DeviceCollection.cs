using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// Tests that run the hub device stand-in, which always binds 127.0.0.1:3000 and :8443, run one
    /// at a time.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }
}
