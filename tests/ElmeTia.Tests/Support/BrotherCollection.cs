using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// Tests that run Brother machine stand-ins (UDP 161, TCP 443) run one at a time.
    /// </summary>
    [CollectionDefinition("Brother", DisableParallelization = true)]
    public class BrotherCollection
    {
    }
}
