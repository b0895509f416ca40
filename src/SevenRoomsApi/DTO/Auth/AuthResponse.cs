/*
 * The authentication reply, with the token under data.token; either level is null when absent.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Auth
{
    internal sealed class AuthResponse
    {
        [JsonProperty("data")]
        public AuthData Data { get; set; }
    }

    internal sealed class AuthData
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
