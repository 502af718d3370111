/*
 * Tests how the reporter reports bus setup failures through its three out values (error flag,
 * code, message) and the order Initialize, CreateMessageService and Shutdown must be called in.
 * Each test runs inside a DataFolder. By default it points SKYLINE_DATA_DIR at a folder holding
 * the bus configuration and a minion ID, and disposing it shuts the bus down and deletes the
 * folder. Because that environment variable is shared, test parallelization is turned off for the
 * assembly.
 */
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    public class BusConnectionTests
    {
        [Fact]
        public void WithoutMinionIdTheSystemIsUnmanaged()
        {
            // managed: false leaves out the minion_id file, so the constructor itself is expected
            // to fail; the reporter is disposed at once, since only its out values are checked.
            using (new DataFolder(managed: false))
            {
                new Reporter(out var errorOccurred, out var errorCode, out var errorMessage).Dispose();

                Assert.True(errorOccurred);
                Assert.Equal(-253651, errorCode);
                Assert.Contains("minion ID", errorMessage);
            }
        }

        [Fact]
        public void InitializeWithoutConfigurationReportsNotConfigured()
        {
            // configured: false leaves out skyline_master.json; the constructor's out values are
            // discarded and only Initialize's are checked.
            using (new DataFolder(configured: false))
            using (var reporter = new Reporter(out _, out _, out _))
            {
                reporter.Initialize(out var errorOccurred, out var errorCode, out var errorMessage);

                Assert.True(errorOccurred);
                Assert.Equal(-253650, errorCode);
                Assert.Contains("improperly configured", errorMessage);
            }
        }

        [Fact]
        public void CreateMessageServiceBeforeInitializeReportsNotConnected()
        {
            // The folder is complete, but CreateMessageService runs with no Initialize before it,
            // so the test expects the not-connected code.
            using (new DataFolder())
            using (var reporter = new Reporter(out _, out _, out _))
            {
                reporter.CreateMessageService(out var errorOccurred, out var errorCode, out _);

                Assert.True(errorOccurred);
                Assert.Equal(-253652, errorCode);
            }
        }

        [Fact]
        public void ShutdownLetsInitializeRunAgainButASecondInitializeFails()
        {
            using (new DataFolder())
            using (var reporter = new Reporter(out var constructed, out _, out _))
            {
                // The first out value is the constructor's error flag, so false here means
                // construction raised no error.
                Assert.False(constructed);
                reporter.Initialize(out var errorOccurred, out _, out _);
                Assert.False(errorOccurred);
                reporter.CreateMessageService(out errorOccurred, out _, out _);
                Assert.False(errorOccurred);

                // A second Initialize without a Shutdown in between fails with the same code a
                // missing configuration gives; after Shutdown, Initialize succeeds again.
                reporter.Initialize(out errorOccurred, out var errorCode, out _);
                Assert.True(errorOccurred);
                Assert.Equal(-253650, errorCode);

                reporter.Shutdown();
                reporter.Initialize(out errorOccurred, out _, out _);
                Assert.False(errorOccurred);
            }
        }
    }
}
