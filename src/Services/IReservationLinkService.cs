using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>Manual link and unlink of a POS order and a reservation, for the POS-side screen.</summary>
    public interface IReservationLinkService
    {
        void Link(IOrder order, string reservationId, string previousReservationId);
        void Unlink(IOrder order, string reservationId);
    }
}
