/*
 * Wraps a single reservation, read from the reply's data key.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations
{
    public sealed class ReservationResponse
    {
        [JsonProperty("data")]
        public Reservation Data { get; set; }
    }
}
