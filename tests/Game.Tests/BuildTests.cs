using Xunit;

// The engine stand-in and the container keep static state (scenes, frame loop): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class BuildTests
    {
        [Fact]
        public void HostStarts()
        {
            Assert.Equal(0, Host.Program.Main(new string[0]));
        }
    }
}
