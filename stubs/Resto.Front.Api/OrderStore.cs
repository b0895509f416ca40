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
            var waiter = string.IsNullOrEmpty(waiterName) ? null : new User(Guid.NewGuid(), waiterName);
            var order = new Order(Guid.NewGuid(), number, waiter, items);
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
        public Order(Guid id, int number, IUser waiter, IReadOnlyList<IOrderItem> items)
        {
            Id = id;
            Number = number;
            Waiter = waiter;
            Items = items;
        }

        public Guid Id { get; }
        public int Number { get; }
        public IUser Waiter { get; }
        public IReadOnlyList<IOrderItem> Items { get; }
        public string ExternalData { get; set; }
        public string ExternalNumber { get; set; }
    }

    public sealed class User : IUser
    {
        public User(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    public sealed class OrderItem : IOrderItem
    {
        public OrderItem(string name, decimal amount, decimal price)
        {
            Name = name;
            Amount = amount;
            Price = price;
        }

        public string Name { get; }
        public decimal Amount { get; }
        public decimal Price { get; }
    }
}
