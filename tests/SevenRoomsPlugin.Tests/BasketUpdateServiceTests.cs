using Resto.Front.Api.SevenRoomsPlugin.DAL;
using Resto.Front.Api.SevenRoomsPlugin.Services;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    public class BasketUpdateServiceTests
    {
        [Fact]
        public void QueueGoesOnAfterAFailureAndSkipsSyncedChecks()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);
            var client = StandIn.Client(settings);
            client.Authenticate();
            var repo = new Repository(settings.DatabasePath);
            // Marking r-102/7 as synced before queueing means the second entry below is expected
            // to be skipped rather than sent.
            repo.InsertSyncedCheckNumber("r-102", "7");

            // The assertions run only after the queue is disposed, so they rely on disposal having
            // handled all three entries.
            using (var queue = new BasketUpdateService(client, repo, PluginContext.Log))
            {
                queue.EnqueueAddCheckNumber("unknown", "7");
                queue.EnqueueAddCheckNumber("r-102", "7");
                queue.EnqueueAddCheckNumber("r-101", "7");
            }

            Assert.Empty(client.GetReservation("r-102").CheckNumbers);
            Assert.Equal(new[] { "7" }, client.GetReservation("r-101").CheckNumbers);
            Assert.True(repo.IsCheckNumberSynced("r-101", "7"));
        }
    }
}
