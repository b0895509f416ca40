// Stand-in for the POS host's side of its API: an in-memory order store, used by the example host and the tests.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.StandIn
{
    public sealed class OrderStore : IOperationService
    {
        private readonly Dictionary<Guid, Order> _orders = new Dictionary<Guid, Order>();

        public Order OpenOrder(int number, string waiterName, params OrderItem[] items)
        {
            var waiter = string.IsNullOrEmpty(waiterName) ? null : new User { Id = Guid.NewGuid(), Name = waiterName };
            var order = new Order { Id = Guid.NewGuid(), Number = number, Waiter = waiter, Items = items };
            lock (_orders) _orders[order.Id] = order;
            return order;
        }

        public IOrder GetOrderById(Guid orderId) => Find(orderId);

        public void SetOrderExternalData(IOrder order, string value, bool allowReset)
        {
            if (string.IsNullOrEmpty(value) && !allowReset)
                throw new InvalidOperationException($"Empty external data for order {order.Number} needs allowReset");
            Find(order.Id).ExternalData = value;
        }

        public void SetOrderExternalNumber(IOrder order, string value) => Find(order.Id).ExternalNumber = value;

        private Order Find(Guid orderId)
        {
            lock (_orders)
            {
                if (!_orders.TryGetValue(orderId, out var order))
                    throw new KeyNotFoundException($"Order {orderId} not found");
                return order;
            }
        }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public IUser Waiter { get; set; }
        public IReadOnlyList<IOrderItem> Items { get; set; }
        public string ExternalData { get; set; }
        public string ExternalNumber { get; set; }
    }

    public sealed class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class OrderItem : IOrderItem
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }
}
