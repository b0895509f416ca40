/*
 * Checks that a sync run reads every page of the reservation search into the local store, and that
 * a later run updates the fields from the service while leaving the local link columns as they
 * were.
 */
using Resto.Front.Api.SevenRoomsPlugin.DAL;
using Resto.Front.Api.SevenRoomsPlugin.Enums;
using Resto.Front.Api.SevenRoomsPlugin.Services;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    public class ReservationSyncTests
    {
        [Fact]
        public void SyncFillsStoreOverPagesAndKeepsLinksOnNextRun()
        {
            // A page size of 2 makes the server cap every page at two results, so the sync must
            // follow the cursor to reach r-104.
            using var server = StandIn.Server(pageSize: 2);
            var settings = StandIn.Settings(server);
            var client = StandIn.Client(settings);
            client.Authenticate();
            var repo = new Repository(settings.DatabasePath);
            using var sync = new ReservationSyncService(client, repo, PluginContext.Log, settings.SyncIntervalSeconds);

            sync.RunOnce();
            var single = repo.GetReservation("r-101");
            Assert.Equal(("REF101", "BOOKED", "[\"12\"]"), (single.ReferenceCode, single.SrStatus, single.TablesJson));
            Assert.Equal("[\"3\",\"4\"]", repo.GetReservation("r-102").TablesJson);
            Assert.Equal("REF104", repo.GetReservation("r-104").ReferenceCode);
            Assert.Null(repo.GetReservation("r-201"));

            // Sets a local link and changes the status on the server between runs. The second run
            // must take the new status but keep order-1, 42 and Matched.
            repo.UpdateReservationLink("r-101", "order-1", "42", MatchState.Matched);
            client.UpdateReservationStatus("r-101", "ARRIVED");
            sync.RunOnce();
            var changed = repo.GetReservation("r-101");
            Assert.Equal("ARRIVED", changed.SrStatus);
            Assert.Equal(("order-1", "42", MatchState.Matched), (changed.SyrveOrderId, changed.SyrveCheckNumber, changed.MatchState));
        }
    }
}
