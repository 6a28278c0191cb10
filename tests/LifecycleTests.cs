using EcrLibrary;
using Xunit;

namespace EcrLibrary.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void VersionInitializeAndCleanup()
        {
            Assert.Contains("stand-in", EcrLib.getVersion());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.initialize());
            EcrLib.cleanup();
        }
    }
}
