using Xunit;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Tests that bind fixed ports (the device stand-in on 127.0.0.1:3000/8443, the SFTP server on
    /// 127.0.0.1:22) run one at a time.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection {}
}
