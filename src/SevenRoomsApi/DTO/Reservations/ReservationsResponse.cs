using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations
{
    /// <summary>One page of a reservation search; Cursor is null on the last page.</summary>
    public sealed class ReservationsResponse
    {
        [JsonProperty("data")]
        public ReservationsData Data { get; set; }
    }

    public sealed class ReservationsData
    {
        [JsonProperty("results")]
        public List<Reservation> Results { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }
    }
}
