// Stand-in for the POS host's API (Resto.Front.Api): the order operations the plug-in calls.
using System;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        void SetOrderExternalData(IOrder order, string value, bool allowReset);
        void SetOrderExternalNumber(IOrder order, string value);
    }
}
