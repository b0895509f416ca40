using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>Queues check-number and basket changes for the reservation service, sent in enqueue order.</summary>
    internal interface IBasketUpdateService
    {
        void EnqueueAddCheckNumber(string reservationId, string checkNumber);
        void EnqueueRemoveCheckNumber(string reservationId, string checkNumber);
        void EnqueueBasketUpdate(string reservationId, BasketUpdatePayload payload);
    }
}
