using System.Net;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    public class SevenRoomsClientTests
    {
        [Fact]
        public void AuthenticateAndRefuseWithoutToken()
        {
            using var server = StandIn.Server();
            var settings = StandIn.Settings(server);

            // Uses a client that has never called Authenticate.
            var before = Assert.Throws<SevenRoomsApiException>(() => StandIn.Client(settings).GetReservation("r-101"));
            Assert.Contains("Not authenticated", before.Message);

            // The server took its credentials from the settings as loaded, so changing the secret
            // here makes /auth answer 401.
            settings.ClientSecret = "wrong";
            var refused = Assert.Throws<SevenRoomsApiException>(() => StandIn.Client(settings).Authenticate());
            Assert.Contains("HTTP 401", refused.Message);
        }

        [Fact]
        public void SearchFiltersAndPagesByCursor()
        {
            using var server = StandIn.Server();
            var client = StandIn.Client(StandIn.Settings(server));
            client.Authenticate();

            // Three reservations match that date. On page one: start 0, size min(2, page size) =
            // 2, and 2 < 3, so the cursor is "2". On page two: start 2 gives one result, and 4 < 3
            // is false, so the cursor is null.
            var first = client.SearchReservations(null, limit: 2, fromDate: "2026-12-13", toDate: "2026-12-13");
            Assert.NotNull(first.Data.Cursor);
            var second = client.SearchReservations(null, limit: 2, cursor: first.Data.Cursor, fromDate: "2026-12-13", toDate: "2026-12-13");
            Assert.Null(second.Data.Cursor);

            var ids = first.Data.Results.Concat(second.Data.Results).Select(r => r.Id);
            Assert.Equal(new[] { "r-101", "r-102", "r-103" }, ids);
        }

        [Fact]
        public void UpdatesAreSeenInGetReservationAndBasketIsReceived()
        {
            using var server = StandIn.Server();
            var client = StandIn.Client(StandIn.Settings(server));
            client.Authenticate();

            // Adding 77 and 78 and then removing 77 should leave only 78. The comma list "12,14"
            // becomes two table numbers.
            client.UpdateReservationStatus("r-101", "SEATED");
            client.UpdateReservationTables("r-101", "12,14");
            client.AddCheckNumber("r-101", "77");
            client.AddCheckNumber("r-101", "78");
            client.RemoveCheckNumber("r-101", "77");
            var reservation = client.GetReservation("r-101");
            Assert.Equal("REF101", reservation.ReferenceCode);
            Assert.Equal("SEATED", reservation.Status);
            Assert.Equal(new[] { "12", "14" }, reservation.TableNumbers);
            Assert.Equal(new[] { "78" }, reservation.CheckNumbers);

            client.UpdateBasket(new BasketUpdatePayload { ReservationId = "r-101", CheckNumber = "78", Total = 9.5m });
            Assert.Equal("78", (string)Assert.Single(server.Baskets)["check_number"]);
        }

        [Fact]
        public void UnauthorizedReauthenticatesOnceAndTooManyRequestsIsRetried()
        {
            // The five replies are used in order. Auth gives t1. The GET with t1 gets 401. A new
            // auth gives t2. The GET with t2 gets 429. The GET is repeated and gets the data. A
            // sixth request would fail the test, because Dequeue on an empty queue throws.
            var handler = new ScriptedHandler(
                (HttpStatusCode.OK, "{\"data\":{\"token\":\"t1\"}}"),
                (HttpStatusCode.Unauthorized, "{\"status\":401}"),
                (HttpStatusCode.OK, "{\"data\":{\"token\":\"t2\"}}"),
                ((HttpStatusCode)429, "{\"status\":429}"),
                (HttpStatusCode.OK, "{\"data\":{\"id\":\"r-1\"}}"));
            // ApiUrl only gives the HttpClient a base address; the scripted handler answers every
            // request without a network call.
            var settings = Services.Cfg.SettingsService.Load();
            settings.ApiUrl = "http://localhost/";
            var client = StandIn.Client(settings, handler);
            client.Authenticate();

            Assert.Equal("r-1", client.GetReservation("r-1").Id);
            // The token is sent as the bare Authorization value, with no scheme. Auth requests
            // carry none, so their entries end in a space.
            Assert.Equal(new[] { "/auth ", "/reservations/r-1 t1", "/auth ", "/reservations/r-1 t2", "/reservations/r-1 t2" }, handler.Seen);
        }

        /// <summary>Answers each request with the next scripted reply and records its path and token.</summary>
        private sealed class ScriptedHandler : HttpMessageHandler
        {
            private readonly Queue<(HttpStatusCode Status, string Body)> _replies;

            public ScriptedHandler(params (HttpStatusCode, string)[] replies)
            {
                _replies = new Queue<(HttpStatusCode, string)>(replies);
            }

            public List<string> Seen { get; } = new List<string>();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Without the header TryGetValues gives null, which is replaced by an empty
                // sequence so the entry still has the path.
                request.Headers.TryGetValues("Authorization", out var token);
                Seen.Add(request.RequestUri.AbsolutePath + " " + string.Join("", token ?? Enumerable.Empty<string>()));
                var (status, body) = _replies.Dequeue();
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
            }
        }
    }
}
