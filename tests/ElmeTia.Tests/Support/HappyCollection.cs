using Xunit;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Tests that listen on the Happy listening port run one at a time.
    /// </summary>
    [CollectionDefinition("Happy", DisableParallelization = true)]
    public class HappyCollection
    {
    }
}
