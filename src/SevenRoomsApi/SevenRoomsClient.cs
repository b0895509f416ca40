/*
 * Wraps the SevenRooms REST API in blocking calls: reservation search and lookup, form-encoded
 * reservation updates, and a JSON basket-update post. Authenticate must succeed first. It stores
 * the token that every later API request sends in its Authorization header, and each public call
 * checks for it through EnsureToken. Every call after auth goes through Execute. Execute sends
 * once, re-authenticates and resends on a 401, and resends with growing delays while the reply is
 * 429. It then turns any remaining non-success status into a SevenRoomsApiException that carries
 * the body. Async HttpClient calls are awaited synchronously with GetAwaiter().GetResult().
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.SevenRoomsPlugin.Extensions;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Auth;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations;
using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;


namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi
{
    internal sealed class SevenRoomsClient : ISevenRoomsClient
    {
        /// <summary>HTTP request timeout in seconds.</summary>
        internal const int HttpTimeoutSeconds = 30;

        /// <summary>
        /// Extra sends allowed for a 429 reply; a 401 gets a single resend regardless of this
        /// value.
        /// </summary>
        private const int MaxRetries = 3;
        /// <summary>
        /// Compared by casting to HttpStatusCode in ApplyRateLimitBackoff.
        /// </summary>
        private const int HttpStatusTooManyRequests = 429;

        private readonly HttpClient _http;
        private readonly ISettingsService _settings;
        private readonly ILog _log;
        /// <summary>
        /// Null until Authenticate succeeds, then replaced by each later successful Authenticate;
        /// read and written only under _tokenLock.
        /// </summary>
        private string _token;
        private readonly object _tokenLock = new object();

        /// <summary>
        /// The injected HttpClient is used as is and never disposed here; relative paths such as
        /// "auth" and "reservations" are resolved against its BaseAddress.
        /// </summary>
        public SevenRoomsClient(ISettingsService settings, ILog log, HttpClient httpClient)
        {
            _settings = settings;
            _log = log;
            _http = httpClient;
        }

        /// <summary>
        /// Posts client_id and client_secret as a form to auth. It sends directly rather than
        /// through Execute, so a 401 or 429 here is not retried and simply throws with the status
        /// and body.
        /// </summary>
        public void Authenticate()
        {
            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", _settings.ClientId),
                new KeyValuePair<string, string>("client_secret", _settings.ClientSecret)
            });
            var response = _http.PostAsync("auth", form).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            if (!response.IsSuccessStatusCode)
            {
                throw new SevenRoomsApiException(
                    $"Auth failed: HTTP {(int)response.StatusCode} - {body}");
            }

            var authResponse = JsonConvert.DeserializeObject<AuthResponse>(body);
            // A success status whose JSON lacks data.token, or whose body deserializes to null,
            // still counts as a failure.
            if (authResponse?.Data?.Token == null)
            {
                throw new SevenRoomsApiException("Auth returned no token: " + body);
            }

            lock (_tokenLock)
            {
                _token = authResponse.Data.Token;
            }

            _log.DebugInfo("Authenticated successfully");
        }

        /// <summary>
        /// Checks only that a token is present; an expired token is detected later by the 401
        /// handling in Execute.
        /// </summary>
        private void EnsureToken()
        {
            lock (_tokenLock)
            {
                if (string.IsNullOrEmpty(_token))
                {
                    throw new SevenRoomsApiException("Not authenticated. Call Authenticate() first.");
                }
            }
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string url)
        {
            var request = new HttpRequestMessage(method, url);
            lock (_tokenLock)
            {
                // The token goes in as the raw header value with no scheme prefix, which
                // TryAddWithoutValidation accepts.
                request.Headers.TryAddWithoutValidation("Authorization", _token);
            }

            return request;
        }

        /// <summary>
        /// Returns the body of the final response when it is a success. The content is read before
        /// the first send because every resend is rebuilt from the saved bytes and content type.
        /// The 401 step runs before the 429 loop, so a resend after re-auth can itself be
        /// rate-limited. Example: a reply sequence of 401, 429, 429, 200 gives one re-auth and
        /// delays of 2s and 4s, then returns the 200 body.
        /// </summary>
        private string Execute(HttpRequestMessage request)
        {
            // Buffer content bytes upfront so retries don't hit a disposed stream
            byte[] contentBytes = null;
            MediaTypeHeaderValue contentType = null;
            if (request.Content != null)
            {
                contentBytes = request.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                contentType = request.Content.Headers.ContentType;
            }

            // Logged through PluginContext.Log rather than the injected _log, and only when
            // ExtendedLogs is on.
            if (_settings.ExtendedLogs)
            {
                PluginContext.Log.DebugHttpRequestMessageInfo(request);
            }

            var (response, body) = DoSend(request);

            if (_settings.ExtendedLogs)
            {
                PluginContext.Log.DebugInfo("Response", response);
                PluginContext.Log.DebugInfo("Body", body);
            }

            // Auto-retry on 401 (token expired)
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _log.DebugWarn("Token expired, re-authenticating");
                // If Authenticate throws, that exception propagates and no resend happens. Only
                // one 401 is handled; a second 401 on the resend falls through to the error below.
                Authenticate();
                (response, body) = DoSend(CreateRetryRequest(request.Method, request.RequestUri, contentBytes, contentType));
            }

            // Rate-limit retry applies to both fresh and re-auth responses
            (response, body) = ApplyRateLimitBackoff(response, body, request.Method, request.RequestUri, contentBytes, contentType);

            // Covers any status left after retries, including a 429 that persisted through all
            // MaxRetries resends.
            if (!response.IsSuccessStatusCode)
            {
                throw new SevenRoomsApiException(
                    $"API error: HTTP {(int)response.StatusCode} - {body}");
            }

            return body;
        }

        /// <summary>
        /// Reads the whole body as a string before returning, for success and error statuses alike.
        /// </summary>
        private (HttpResponseMessage response, string body) DoSend(HttpRequestMessage request)
        {
            var response = _http.SendAsync(request).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return (response, body);
        }

        private (HttpResponseMessage response, string body) ApplyRateLimitBackoff(
            HttpResponseMessage response, string body,
            HttpMethod method, Uri uri,
            byte[] contentBytes, MediaTypeHeaderValue contentType)
        {
            // The delay doubles from 2s: attempts 0, 1 and 2 wait 2s, 4s and 8s. That is at most
            // 14s of waiting and three extra sends before the last reply is returned, whatever its
            // status.
            for (var attempt = 0; attempt < MaxRetries && response.StatusCode == (HttpStatusCode)HttpStatusTooManyRequests; attempt++)
            {
                var delaySec = (int)Math.Pow(2, attempt + 1);
                _log.DebugWarn($"Rate limited (429), retrying in {delaySec}s (attempt {attempt + 1}/{MaxRetries})");
                Task.Delay(TimeSpan.FromSeconds(delaySec)).GetAwaiter().GetResult();
                (response, body) = DoSend(CreateRetryRequest(method, uri, contentBytes, contentType));
            }

            return (response, body);
        }

        /// <summary>
        /// Builds a fresh request with the current token, so a resend after re-auth carries the new
        /// one. Only the Authorization header and the body with its content type are copied; other
        /// headers of the first request are not.
        /// </summary>
        private HttpRequestMessage CreateRetryRequest(HttpMethod method, Uri uri, byte[] contentBytes, MediaTypeHeaderValue contentType)
        {
            var request = new HttpRequestMessage(method, uri);
            lock (_tokenLock)
            {
                request.Headers.TryAddWithoutValidation("Authorization", _token);
            }

            if (contentBytes != null)
            {
                request.Content = new ByteArrayContent(contentBytes);
                request.Content.Headers.ContentType = contentType;
            }

            return request;
        }

        public ReservationsResponse SearchReservations(
            string updatedSince,
            int limit = 400,
            string cursor = null,
            string fromDate = null,
            string toDate = null)
        {
            EnsureToken();
            // Parameters are appended in a fixed order, with every value escaped and null or empty
            // options skipped. Example: limit 400 and cursor "abc", with the other options empty,
            // give reservations?venue_group_id=…&venue_id=…&limit=400&cursor=abc.
            var url = $"reservations?venue_group_id={Uri.EscapeDataString(_settings.VenueGroupId)}&venue_id={Uri.EscapeDataString(_settings.VenueId)}&limit={limit}";
            if (!string.IsNullOrEmpty(updatedSince))
            {
                url += $"&updated_since={Uri.EscapeDataString(updatedSince)}";
            }

            if (!string.IsNullOrEmpty(fromDate))
            {
                url += $"&from_date={Uri.EscapeDataString(fromDate)}";
            }

            if (!string.IsNullOrEmpty(toDate))
            {
                url += $"&to_date={Uri.EscapeDataString(toDate)}";
            }

            if (!string.IsNullOrEmpty(cursor))
            {
                url += $"&cursor={Uri.EscapeDataString(cursor)}";
            }

            var request = CreateRequest(HttpMethod.Get, url);
            var body = Execute(request);
            return JsonConvert.DeserializeObject<ReservationsResponse>(body);
        }

        /// <summary>
        /// Returns null when the body deserializes to null or has no data object; HTTP errors throw
        /// from Execute instead.
        /// </summary>
        public Reservation GetReservation(string reservationId)
        {
            EnsureToken();
            var request = CreateRequest(HttpMethod.Get, $"reservations/{Uri.EscapeDataString(reservationId)}");
            var body = Execute(request);
            var response = JsonConvert.DeserializeObject<ReservationResponse>(body);
            return response?.Data;
        }

        /// <summary>
        /// Sends the dictionary as one form-encoded POST; the helpers below each send a single
        /// field through here. The fields are logged on every call, whether or not ExtendedLogs is
        /// on.
        /// </summary>
        public void UpdateReservation(string reservationId, Dictionary<string, string> formFields)
        {
            EnsureToken();
            var content = new FormUrlEncodedContent(formFields);

            PluginContext.Log.DebugInfo("UpdateReservation fields", formFields);

            var request = CreateRequest(HttpMethod.Post, $"reservations/{Uri.EscapeDataString(reservationId)}");
            request.Content = content;
            Execute(request);
        }

        public void AddCheckNumber(string reservationId, string checkNumber)
        {
            // Sends the check number as the add_check_numbers field; each sibling helper does the
            // same with its own field name.
            UpdateReservation(reservationId, new Dictionary<string, string>
            {
                { "add_check_numbers", checkNumber }
            });
        }

        public void RemoveCheckNumber(string reservationId, string checkNumber)
        {
            UpdateReservation(reservationId, new Dictionary<string, string>
            {
                { "remove_check_numbers", checkNumber }
            });
        }

        public void UpdateReservationStatus(string reservationId, string status)
        {
            UpdateReservation(reservationId, new Dictionary<string, string>
            {
                { "status", status }
            });
        }

        public void UpdateReservationTables(string reservationId, string tableNumbers)
        {
            UpdateReservation(reservationId, new Dictionary<string, string>
            {
                { "table_numbers", tableNumbers }
            });
        }

        /// <summary>
        /// Posts the payload as JSON to the basket-updates webhook path built from the escaped
        /// VenueId and PosId.
        /// </summary>
        public void UpdateBasket(BasketUpdatePayload payload)
        {
            EnsureToken();
            var json = JsonConvert.SerializeObject(payload);
            var url = $"venues/{Uri.EscapeDataString(_settings.VenueId)}/webhooks/{Uri.EscapeDataString(_settings.PosId)}/basket/updates";
            var request = CreateRequest(HttpMethod.Post, url);
            var content = new StringContent(json);
            // Replaces StringContent's default text/plain type so the body is sent as
            // application/json.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            request.Content = content;
            Execute(request);
        }
    }
}
