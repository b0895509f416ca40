using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;

namespace Resto.Front.Api.SevenRoomsPlugin.Services.BasketItemMapping
{
    /// <summary>
    /// Maps an order to a basket snapshot; the reservation id is set when the snapshot is queued.
    /// </summary>
    internal static class BasketPayloadBuilder
    {
        public static BasketUpdatePayload Build(IOrder order, string status)
        {
            var items = order.Items
                .Select(i => new BasketItem { Name = i.Name, Quantity = i.Amount, Price = i.Price })
                .ToList();

            return new BasketUpdatePayload
            {
                CheckNumber = order.Number.ToString(),
                Status = status,
                Items = items,
                Total = items.Sum(i => i.Quantity * i.Price)
            };
        }
    }
}
