using System.Globalization;
using Microsoft.Data.Sqlite;
using Resto.Front.Api.SevenRoomsPlugin.DAL;
using Resto.Front.Api.SevenRoomsPlugin.Enums;
using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    /// <summary>Link and unlink through the plug-in's start, against the reservation service stand-in.</summary>
    public class ReservationLinkTests
    {
        [Fact]
        public void LinkSendsCheckAndBasketAndRecordsTheMatch()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);
            var order = StandIn.Orders.OpenOrder(101, "Anna", new OrderItem { Name = "Steak", Amount = 2, Price = 18.5m }, new OrderItem { Name = "Wine", Amount = 1, Price = 7m });

            using (var plugin = new SevenRoomsPlugin(settings))
                plugin.ReservationLinkService.Link(order, "r-101", null);

            Assert.Equal(("r-101", "REF101"), (order.ExternalData, order.ExternalNumber));
            var stored = new Repository(settings.DatabasePath).GetReservation("r-101");
            Assert.Equal((MatchState.Matched, "101", true), (stored.MatchState, stored.SyrveCheckNumber, stored.ManualLock));
            var lockedUntil = DateTime.ParseExact(stored.ManualLockUntil, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(lockedUntil - DateTime.UtcNow, TimeSpan.FromHours(settings.ManualLockHours - 0.1), TimeSpan.FromHours(settings.ManualLockHours));
            Assert.Equal("LINK", Scalar(settings, "SELECT action FROM audit_log WHERE reservation_id = 'r-101'"));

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
                plugin.ReservationLinkService.Link(order, "r-102", order.ExternalData);
            }

            var repo = new Repository(settings.DatabasePath);
            Assert.Equal((MatchState.New, null), (repo.GetReservation("r-101").MatchState, repo.GetReservation("r-101").SyrveCheckNumber));
            Assert.Equal(MatchState.Matched, repo.GetReservation("r-102").MatchState);
            Assert.Empty(CheckNumbers(settings, "r-101"));
            Assert.Equal(new[] { "102" }, CheckNumbers(settings, "r-102"));
        }

        [Fact]
        public void UnlinkInSilentModeReturnsArrivedReservationToTableWait()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);

            LinkAndUnlink(settings, "r-103");

            Assert.Equal(MatchState.WaitingTableOpen, new Repository(settings.DatabasePath).GetReservation("r-103").MatchState);
            Assert.Equal(2L, Scalar(settings, "SELECT COUNT(*) FROM table_waits WHERE reservation_id = 'r-103'"));
            Assert.Empty(CheckNumbers(settings, "r-103"));
        }

        [Fact]
        public void UnlinkOutsideSilentModeResetsToNewAndKeepsCheckWhenRemovalIsOff()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);
            settings.AutoTableOpenMode = IntegrationMode.Disabled;
            settings.AllowRemoveCheckNumberOnUnlink = false;

            var order = LinkAndUnlink(settings, "r-103");

            Assert.Equal(MatchState.New, new Repository(settings.DatabasePath).GetReservation("r-103").MatchState);
            Assert.Equal(0L, Scalar(settings, "SELECT COUNT(*) FROM table_waits"));
            Assert.Equal(new[] { order.Number.ToString() }, CheckNumbers(settings, "r-103"));
        }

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

        private static string[] CheckNumbers(SettingsService settings, string reservationId)
        {
            var client = StandIn.Client(settings);
            client.Authenticate();
            return client.GetReservation(reservationId).CheckNumbers.ToArray();
        }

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
