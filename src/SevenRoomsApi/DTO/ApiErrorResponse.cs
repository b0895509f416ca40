/*
 * Holds the numeric status and msg text of a JSON error reply from the API.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO
{
    public sealed class ApiErrorResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }
    }
}
