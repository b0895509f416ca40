/*
 * Repository implements this interface over SQLite. Reservation rows are keyed by the service's
 * reservation id, and the two pair tables by that id together with a check or table number.
 */
using Resto.Front.Api.SevenRoomsPlugin.DAL.Entities;
using Resto.Front.Api.SevenRoomsPlugin.Enums;

namespace Resto.Front.Api.SevenRoomsPlugin.Data
{
    /// <summary>The plug-in's local store of reservations, their links to orders and its audit trail.</summary>
    internal interface IRepository
    {
        void UpsertReservation(string reservationId, string referenceCode, string status, string tablesJson);
        void UpdateReservationLink(string reservationId, string orderId, string orderNumber, MatchState state);
        /// <summary>
        /// Callers that pass only the id and the flag clear the until value, because lockedUntil
        /// defaults to null.
        /// </summary>
        void SetManualLock(string reservationId, bool locked, string lockedUntil = null);
        ReservationEntity GetReservation(string reservationId);
        bool IsCheckNumberSynced(string reservationId, string checkNumber);
        void InsertSyncedCheckNumber(string reservationId, string checkNumber);
        void RemoveSyncedCheckNumber(string reservationId, string checkNumber);
        void InsertTableWait(string reservationId, string tableNumber);
        void LogAudit(AuditEntry entry);
    }
}
