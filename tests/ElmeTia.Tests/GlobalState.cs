using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// Tests that set the program's static state (string resources, logger) run one at a time.
    /// </summary>
    [CollectionDefinition("Global state", DisableParallelization = true)]
    public class GlobalStateCollection
    {
    }
}
