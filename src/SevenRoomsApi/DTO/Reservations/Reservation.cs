using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations
{
    public sealed class Reservation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("reference_code")]
        public string ReferenceCode { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>The service sends one table as a plain string and several as an array.</summary>
        [JsonProperty("table_numbers")]
        [JsonConverter(typeof(SingleOrArrayConverter))]
        public List<string> TableNumbers { get; set; }

        [JsonProperty("check_numbers")]
        public List<string> CheckNumbers { get; set; }
    }
}
