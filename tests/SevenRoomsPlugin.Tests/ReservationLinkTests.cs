using System.Globalization;
using Microsoft.Data.Sqlite;
using Resto.Front.Api.SevenRoomsPlugin.DAL;
using Resto.Front.Api.SevenRoomsPlugin.Enums;
using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    public class ReservationLinkTests
    {
        [Fact]
        public void LinkSendsCheckAndBasketAndRecordsTheMatch()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);
            // The items give the expected basket total: 2 × 18.5 + 1 × 7 = 44, spread over two
            // item lines.
            var order = StandIn.Orders.OpenOrder(101, "Anna", new OrderItem { Name = "Steak", Amount = 2, Price = 18.5m }, new OrderItem { Name = "Wine", Amount = 1, Price = 7m });

            using (var plugin = new SevenRoomsPlugin(settings))
                plugin.ReservationLinkService.Link(order, "r-101", null);

            // After a link, the order carries the reservation id in ExternalData and its reference
            // code in ExternalNumber.
            Assert.Equal(("r-101", "REF101"), (order.ExternalData, order.ExternalNumber));
            var stored = new Repository(settings.DatabasePath).GetReservation("r-101");
            // The stored check number is the order number as text, and a link sets the manual
            // lock.
            Assert.Equal((MatchState.Matched, "101", true), (stored.MatchState, stored.SyrveCheckNumber, stored.ManualLock));
            var lockedUntil = DateTime.Parse(stored.ManualLockUntil, CultureInfo.InvariantCulture);
            // The lock end is compared with UtcNow, so it is stored as UTC. It must fall within
            // ManualLockHours from now, allowing up to 0.1 h (6 minutes) for the test's own run
            // time.
            Assert.InRange(lockedUntil - DateTime.UtcNow, TimeSpan.FromHours(settings.ManualLockHours - 0.1), TimeSpan.FromHours(settings.ManualLockHours));
            Assert.Equal("LINK", Scalar(settings, "SELECT action FROM audit_log WHERE reservation_id = 'r-101'"));

            // Read from the server rather than the local store, to show the check number was
            // really sent.
            Assert.Equal(new[] { "101" }, CheckNumbers(settings, "r-101"));
            var basket = Assert.Single(server.Baskets);
            Assert.Equal(("r-101", "101", 44m, 2), ((string)basket["reservation_id"], (string)basket["check_number"], (decimal)basket["total"], basket["items"].Count()));
        }

        [Fact]
        public void RelinkMovesTheCheckNumberToTheNewReservation()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);
            var order = StandIn.Orders.OpenOrder(102, null);

            using (var plugin = new SevenRoomsPlugin(settings))
            {
                plugin.ReservationLinkService.Link(order, "r-101", null);
                // Passing the order's current ExternalData (r-101 after the first link) names the
                // reservation being left. The test expects r-101 to return to New with no check
                // number, both locally and on the server.
                plugin.ReservationLinkService.Link(order, "r-102", order.ExternalData);
            }

            var repo = new Repository(settings.DatabasePath);
            Assert.Equal((MatchState.New, null), (repo.GetReservation("r-101").MatchState, repo.GetReservation("r-101").SyrveCheckNumber));
            Assert.Equal(MatchState.Matched, repo.GetReservation("r-102").MatchState);
            Assert.Empty(CheckNumbers(settings, "r-101"));
            Assert.Equal(new[] { "102" }, CheckNumbers(settings, "r-102"));
        }

        [Fact]
        public void UnlinkReturnsToTableWaitOnlyInSilentModeAndRemovesCheckOnlyWhenAllowed()
        {
            using var server = StandIn.Server();
            var silent = StandIn.Settings(server);
            // The settings here are as loaded; the test's name calls these the silent table-open
            // mode.
            LinkAndUnlink(silent, "r-103");
            Assert.Equal(MatchState.WaitingTableOpen, new Repository(silent.DatabasePath).GetReservation("r-103").MatchState);
            // Two table_waits rows are expected for r-103 after one link and one unlink in this
            // mode.
            Assert.Equal(2L, Scalar(silent, "SELECT COUNT(*) FROM table_waits WHERE reservation_id = 'r-103'"));
            Assert.Empty(CheckNumbers(silent, "r-103"));

            // Reuses the same server but a new database. Because the first half already removed
            // the check from r-103, the check found at the end comes from this second link alone.
            var other = StandIn.Settings(server);
            other.AutoTableOpenMode = IntegrationMode.Disabled;
            other.AllowRemoveCheckNumberOnUnlink = false;
            var order = LinkAndUnlink(other, "r-103");
            Assert.Equal(MatchState.New, new Repository(other.DatabasePath).GetReservation("r-103").MatchState);
            // Counts over the whole table, so with table opening disabled no wait row may be
            // written for any reservation.
            Assert.Equal(0L, Scalar(other, "SELECT COUNT(*) FROM table_waits"));
            Assert.Equal(new[] { order.Number.ToString() }, CheckNumbers(other, "r-103"));
        }

        /// <summary>
        /// Opens order 103, then links and unlinks it within one plug-in lifetime. Unlinking is
        /// expected to leave both external fields as empty strings, not null.
        /// </summary>
        private static Order LinkAndUnlink(SettingsService settings, string reservationId)
        {
            var order = StandIn.Orders.OpenOrder(103, "Bob");
            using (var plugin = new SevenRoomsPlugin(settings))
            {
                plugin.ReservationLinkService.Link(order, reservationId, null);
                plugin.ReservationLinkService.Unlink(order, order.ExternalData);
            }

            Assert.Equal(("", ""), (order.ExternalData, order.ExternalNumber));
            return order;
        }

        /// <summary>
        /// Uses a separate, newly authenticated client, so the answer reflects the server's state
        /// alone.
        /// </summary>
        private static string[] CheckNumbers(SettingsService settings, string reservationId)
        {
            var client = StandIn.Client(settings);
            client.Authenticate();
            return client.GetReservation(reservationId).CheckNumbers.ToArray();
        }

        /// <summary>
        /// Opens its own connection to the test's database file. ExecuteScalar returns the first
        /// column of the first row, so COUNT(*) comes back as a long (hence 2L and 0L above).
        /// </summary>
        private static object Scalar(SettingsService settings, string sql)
        {
            using var connection = new SqliteConnection("Data Source=" + settings.DatabasePath);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }
    }
}
