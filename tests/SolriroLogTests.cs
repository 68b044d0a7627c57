/*
 * Checks that logging calls reach the network viewer: each test logs through SolriroLog, then asks
 * the shared fixture to wait for a received record that matches a predicate, and checks that
 * record's level and category.
 */
using Solriro;
using Xunit;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class SolriroLogTests
    {
        private readonly LibraryFixture fixture;

        public SolriroLogTests(LibraryFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void PrintSendsTheRecordToTheNetworkViewer()
        {
            SolriroLog.Print(SolriroLog.Level.Warning, "Tests", "printed for the viewer", 1);

            // Assert.NotNull fails the test when no matching record comes back from the wait.
            SolriroLogObject record = fixture.WaitForRecord(r => r.Message == "printed for the viewer");
            Assert.NotNull(record);
            Assert.Equal(SolriroLog.Level.Warning, record.Level);
            Assert.Equal("Tests", record.Category);
        }

        [Fact]
        public void CounterSendsElapsedTimeAndStopWithoutStartIsAnError()
        {
            SolriroLog.CounterStart("measured");
            SolriroLog.CounterStop("measured");
            // The record is matched on the substring "Name:measured)", so the elapsed-time text
            // around the name doesn't affect the match.
            SolriroLogObject elapsed = fixture.WaitForRecord(r => r.Message.Contains("Name:measured)"));
            Assert.NotNull(elapsed);
            Assert.Equal(SolriroLog.Level.Infomation, elapsed.Level);
            Assert.Equal("PerformanceCounter", elapsed.Category);

            // Stopping a name that was never started must produce an Error record in the
            // PerformanceCounter category for this test to pass.
            SolriroLog.CounterStop("never started");
            SolriroLogObject error = fixture.WaitForRecord(r => r.Level == SolriroLog.Level.Error && r.Message == "カウンタが開始されていません。");
            Assert.NotNull(error);
            Assert.Equal("PerformanceCounter", error.Category);
        }
    }
}
