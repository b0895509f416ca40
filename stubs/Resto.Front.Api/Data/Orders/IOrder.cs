// Stand-in for the POS host's API (Resto.Front.Api): an order as the plug-in reads it.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        /// <summary>Null when no waiter is assigned.</summary>
        IUser Waiter { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOrderItem
    {
        string Name { get; }
        decimal Amount { get; }
        decimal Price { get; }
    }
}
