/*
 * Declares the blocking operations used against the SevenRooms API. They cover authenticating,
 * searching reservations by update time, date range and cursor, and fetching one reservation. They
 * also change a reservation's fields, check numbers, status or tables, and post basket updates.
 */
using System.Collections.Generic;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi
{
    public interface ISevenRoomsClient
    {
        void Authenticate();
        /// <summary>
        /// The implementation leaves null or empty optional filters out of the query.
        /// </summary>
        ReservationsResponse SearchReservations(
            string updatedSince,
            int limit = 400,
            string cursor = null,
            string fromDate = null,
            string toDate = null);
        Reservation GetReservation(string reservationId);
        void UpdateReservation(string reservationId, Dictionary<string, string> formFields);
        void AddCheckNumber(string reservationId, string checkNumber);
        void RemoveCheckNumber(string reservationId, string checkNumber);
        void UpdateReservationStatus(string reservationId, string status);
        void UpdateReservationTables(string reservationId, string tableNumbers);
        void UpdateBasket(BasketUpdatePayload payload);
    }
}
