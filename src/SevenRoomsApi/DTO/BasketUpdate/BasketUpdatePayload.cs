/*
 * Json.NET writes these under the snake_case keys in the attributes, with items as an array of
 * name, quantity and price objects. Decimal keeps money amounts exact.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate
{
    /// <summary>A snapshot of an order's basket for the reservation it is linked to.</summary>
    public sealed class BasketUpdatePayload
    {
        [JsonProperty("reservation_id")]
        public string ReservationId { get; set; }

        [JsonProperty("check_number")]
        public string CheckNumber { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("items")]
        public List<BasketItem> Items { get; set; }

        /// <summary>
        /// BasketPayloadBuilder sums quantity times price, so 2 × 4.50 plus 1 × 3 gives 12.00.
        /// </summary>
        [JsonProperty("total")]
        public decimal Total { get; set; }
    }

    public sealed class BasketItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
