/*
 * Links an order to a reservation and unlinks them, keeping the local match record, the manual
 * lock, the check-number sync queue and the order's external fields in step. Link first unlinks a
 * different previously linked reservation and queues removal of a stale check number. It then
 * marks the record matched and locked, re-queues the check number and a basket snapshot, and
 * writes the reservation id and reference code onto the order. Unlink reverses this: it queues
 * check-number removal if the setting allows, returns the record to New or WaitingTableOpen, drops
 * the lock and clears the order's external data and number. Each write to the order refetches it
 * by id, and a failed write only logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.SevenRoomsPlugin.Data;
using Resto.Front.Api.SevenRoomsPlugin.DAL.Entities;
using Resto.Front.Api.SevenRoomsPlugin.Enums;
using Resto.Front.Api.SevenRoomsPlugin.Extensions;
using Resto.Front.Api.SevenRoomsPlugin.Services.BasketItemMapping;
using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>
    /// Manual link/unlink of an order and a reservation. This service mutates the
    /// local match record and pushes the check-number change to SevenRooms via the
    /// basket queue.
    /// </summary>
    internal sealed class ReservationLinkService : IReservationLinkService
    {
        private readonly IRepository _repo;
        private readonly IBasketUpdateService _basketService;
        private readonly ISettingsService _settings;
        private readonly ILog _log;

        public ReservationLinkService(
            IRepository repo,
            IBasketUpdateService basketService,
            ISettingsService settings,
            ILog log)
        {
            _repo = repo;
            _basketService = basketService;
            _settings = settings;
            _log = log;
        }

        public void Link(IOrder order, string reservationId, string previousReservationId)
        {
            // A null previous id means a fresh link, and relinking to the same reservation skips
            // the unlink, so the current link is not torn down and rebuilt.
            if (previousReservationId != null && previousReservationId != reservationId)
            {
                // This must run before the external-data writes further down, because Unlink
                // empties the order's ExternalData and ExternalNumber and Link then writes them
                // again.
                Unlink(order, previousReservationId);
                PluginLog.DebugInfo(_log,
                    $"Relink: unlinked previous reservation {previousReservationId} from order {order.Number}");
            }

            // This reads the record's stored check number, so it has to run before the record is
            // updated for this order.
            ClearPreviousCheckIfNeeded(order, reservationId);

            _repo.UpdateReservationLink(reservationId, order.Id.ToString(), order.Number.ToString(), MatchState.Matched);
            // The lock expires ManualLockHours from now in UTC; for example, at 12:00 UTC with a
            // setting of 4 it expires at 16:00 UTC.
            _repo.SetManualLock(reservationId, true,
                DateTime.UtcNow.AddHours(_settings.ManualLockHours).ToSortable());

            // Clear any apparent-pending sync row that may have been computed
            // by a previous Unlink, then re-enqueue so the number gets re-sent.
            _repo.RemoveSyncedCheckNumber(reservationId, order.Number.ToString());
            _basketService.EnqueueAddCheckNumber(reservationId, order.Number.ToString());

            // Push the initial basket snapshot right away so SevenRooms recalculates
            // totals immediately after the check is linked.
            TryEnqueueBasketSnapshot(order, reservationId);

            // ExternalData carries the reservation id; ExternalNumber carries the
            // reservation's reference code.
            TrySaveExternalData(order, reservationId, allowReset: false);

            // The reference code falls back to the reservation id only for the log text and audit
            // details. ExternalNumber is written only when a real, non-empty reference code
            // exists.
            var reservation = _repo.GetReservation(reservationId);
            var refCode = reservation?.ReferenceCode ?? reservationId;
            if (!string.IsNullOrEmpty(reservation?.ReferenceCode))
            {
                TrySetExternalNumber(order, reservation.ReferenceCode);
            }

            // The audit's ReferenceCode stays null when the reservation has none, while Details
            // carries the fallback value.
            _repo.LogAudit(MakeAuditEntry("LINK", order, reservationId, reservation?.ReferenceCode, $"ref={refCode}"));
            PluginLog.DebugInfo(_log,
                $"Manual link: order {order.Number} -> reservation {reservationId} (ref={refCode})");
        }

        public void Unlink(IOrder order, string reservationId)
        {
            // This runs first, while the record still holds its check number, because the update
            // below clears the link.
            EnqueueCheckNumberRemovalIfNeeded(order, reservationId);

            var state = ResolveUnlinkState(reservationId);
            // Null order id and number detach the order. The state is resolved beforehand because
            // that decision reads the reservation's status and settings.
            _repo.UpdateReservationLink(reservationId, null, null, state);
            _repo.SetManualLock(reservationId, false);

            // In Silent mode an arrived reservation returns to the table wait index,
            // so it can be matched again when an order is opened on its table.
            if (state == MatchState.WaitingTableOpen)
                RestoreTableWaitIfNeeded(reservationId);

            var reservation = _repo.GetReservation(reservationId);
            _repo.LogAudit(MakeAuditEntry("UNLINK", order, reservationId, reservation?.ReferenceCode));
            PluginLog.DebugInfo(_log, $"Unlinked order {order.Number} from reservation {reservationId}");

            // An empty value with allowReset true clears the field; Link writes with allowReset
            // false.
            TrySaveExternalData(order, "", allowReset: true);
            TryClearExternalNumber(order);
        }

        /// <summary>
        /// Returns without queuing anything when there is no reservation, no stored check, or the
        /// stored check equals this order's number. For example, a stored "98" with order 105
        /// queues removal of "98" if the setting allows, while a stored "105" with order 105 does
        /// nothing. The debug log runs whatever the setting is.
        /// </summary>
        private void ClearPreviousCheckIfNeeded(IOrder order, string reservationId)
        {
            var reservation = _repo.GetReservation(reservationId);
            if (reservation == null
                || string.IsNullOrEmpty(reservation.SyrveCheckNumber)
                || reservation.SyrveCheckNumber == order.Number.ToString())
                return;

            // Only enqueue removal if the setting allows it
            if (_settings.AllowRemoveCheckNumberOnUnlink)
                _basketService.EnqueueRemoveCheckNumber(reservationId, reservation.SyrveCheckNumber);
            PluginLog.DebugInfo(_log,
                $"Clearing previous link: reservation {reservationId} was linked to check {reservation.SyrveCheckNumber}");
        }

        /// <summary>
        /// A failure here is only logged as deferred, and the link written earlier still stands.
        /// </summary>
        private void TryEnqueueBasketSnapshot(IOrder order, string reservationId)
        {
            try
            {
                var fullOrder = PluginContext.Operations.GetOrderById(order.Id);
                _basketService.EnqueueBasketUpdate(reservationId,
                    BasketPayloadBuilder.Build(fullOrder, "OPEN"));
                PluginLog.DebugInfo(_log, $"Sent initial basket snapshot for order {order.Number} after manual link");
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(_log, $"Initial basket snapshot deferred for order {order.Number}: {ex.Message}");
            }
        }

        /// <summary>
        /// The record's check number is preferred, with the order's own number as the fallback. For
        /// example, an empty stored value and order 105 queue removal of "105".
        /// </summary>
        private void EnqueueCheckNumberRemovalIfNeeded(IOrder order, string reservationId)
        {
            if (!_settings.AllowRemoveCheckNumberOnUnlink)
                return;

            var reservation = _repo.GetReservation(reservationId);
            var checkNumber = reservation != null && !string.IsNullOrEmpty(reservation.SyrveCheckNumber)
                ? reservation.SyrveCheckNumber
                : order.Number.ToString();

            _basketService.EnqueueRemoveCheckNumber(reservationId, checkNumber);
        }

        /// <summary>
        /// Returns WaitingTableOpen only in Silent mode when the reservation exists and its
        /// SrStatus equals one of the arrived statuses, ignoring case. Any other case, including a
        /// missing reservation, gives New.
        /// </summary>
        private MatchState ResolveUnlinkState(string reservationId)
        {
            if (_settings.AutoTableOpenMode != IntegrationMode.Silent)
                return MatchState.New;

            var res = _repo.GetReservation(reservationId);
            if (res == null
                || !_settings.ReservationArrivedStatuses.Any(s =>
                    string.Equals(s, res.SrStatus, StringComparison.OrdinalIgnoreCase)))
                return MatchState.New;

            return MatchState.WaitingTableOpen;
        }

        /// <summary>
        /// TablesJson is read as a JSON list of table strings, and one wait entry is inserted per
        /// list item, duplicates included. Bad JSON or a null list leaves the index untouched.
        /// </summary>
        private void RestoreTableWaitIfNeeded(string reservationId)
        {
            var res = _repo.GetReservation(reservationId);
            if (res == null || string.IsNullOrEmpty(res.TablesJson))
                return;

            List<string> tables;
            try { tables = JsonConvert.DeserializeObject<List<string>>(res.TablesJson); }
            catch (JsonException ex)
            {
                PluginLog.DebugWarn(_log, $"Failed to parse tables_json for reservation {reservationId}: {ex.Message}");
                return;
            }

            if (tables == null)
                return;

            foreach (var table in tables)
                _repo.InsertTableWait(reservationId, table);

            PluginLog.DebugInfo(_log, $"Re-registered reservation {reservationId} in table wait index for re-match");
        }

        /// <summary>
        /// The order is refetched by id so the write uses its current state rather than the
        /// possibly stale instance passed in. Any exception is logged and swallowed.
        /// </summary>
        private void TrySaveExternalData(IOrder order, string value, bool allowReset)
        {
            // Fresh fetch so the order's current state is used.
            try
            {
                var fullOrder = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.SetOrderExternalData(fullOrder, value, allowReset);
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(_log, $"External data write deferred for order {order.Number} (locked): {ex.Message}");
            }
        }

        /// <summary>
        /// Skipped by Link when the reservation has no reference code, and exceptions are only
        /// logged.
        /// </summary>
        private void TrySetExternalNumber(IOrder order, string refCode)
        {
            try
            {
                var fullOrder = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.SetOrderExternalNumber(fullOrder, refCode);
                PluginLog.DebugInfo(_log, $"Set ExternalNumber={refCode} on order {order.Number}");
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(_log, $"Failed to set ExternalNumber on order {order.Number}: {ex.Message}");
            }
        }

        /// <summary>
        /// Clears the number by writing an empty string to a freshly fetched order.
        /// </summary>
        private void TryClearExternalNumber(IOrder order)
        {
            try
            {
                var fullOrder = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.SetOrderExternalNumber(fullOrder, string.Empty);
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(_log, $"Failed to clear ExternalNumber on order {order.Number}: {ex.Message}");
            }
        }

        /// <summary>
        /// OrderNumber stores the order's Id, and CheckNumber stores its Number. When the order has
        /// no waiter, both employee fields stay null.
        /// </summary>
        private static AuditEntry MakeAuditEntry(string action, IOrder order, string reservationId, string referenceCode, string details = null)
        {
            return new AuditEntry
            {
                Action = action,
                ReservationId = reservationId,
                OrderNumber = order.Id.ToString(),
                CheckNumber = order.Number.ToString(),
                EmployeeName = order.Waiter?.Name,
                EmployeeId = order.Waiter?.Id.ToString(),
                ReferenceCode = referenceCode,
                Details = details
            };
        }
    }
}
