using Resto.Front.Api.SevenRoomsPlugin.Enums;

namespace Resto.Front.Api.SevenRoomsPlugin.DAL.Entities
{
    /// <summary>A reservation's row in the local store.</summary>
    internal sealed class ReservationEntity
    {
        public string Id { get; set; }
        public string ReferenceCode { get; set; }
        public string SrStatus { get; set; }
        /// <summary>The reservation's tables as a JSON array text.</summary>
        public string TablesJson { get; set; }
        public string SyrveOrderId { get; set; }
        public string SyrveCheckNumber { get; set; }
        public MatchState MatchState { get; set; }
        public bool ManualLock { get; set; }
        public string ManualLockUntil { get; set; }
    }
}
