/*
 * Starts and stops the library once. Initialize must give ECR_OK, and after cleanup both setting a
 * link and starting a transaction must report ECR_UNINITIALIZED.
 */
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
            Assert.Equal(ecr_status.ECR_UNINITIALIZED, EcrLib.setTcpIpLink("127.0.0.1", 3000, 1000));
            Assert.Equal(ecr_status.ECR_UNINITIALIZED, EcrLib.startTransaction());
        }
    }
}
