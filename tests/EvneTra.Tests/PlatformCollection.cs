using Xunit;

namespace EvneTra.Tests
{
    // One main-thread queue per process: tests that use the Android stand-in's platform run one at a time.
    [CollectionDefinition("Platform", DisableParallelization = true)]
    public class PlatformCollection { }
}
