/*
 * Sends check-number and basket changes to the reservation service away from the caller's thread.
 * Each Enqueue method wraps its client call, plus any store update that records it, in a named
 * closure and adds that to the queue. The worker started in the constructor runs the closures one
 * at a time in the order they were added, so an add followed by a remove for one check reaches the
 * service in that order. The store marks a check number synced only after the client call returns,
 * so a failed add leaves it unmarked.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Resto.Front.Api.SevenRoomsPlugin.Data;
using Resto.Front.Api.SevenRoomsPlugin.Extensions;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.BasketUpdate;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>
    /// One FIFO queue and one worker thread; a failed item is logged and the worker goes on.
    /// </summary>
    internal sealed class BasketUpdateService : IBasketUpdateService, IDisposable
    {
        /// <summary>
        /// Name serves only the warning logged when Send throws.
        /// </summary>
        private readonly BlockingCollection<(string Name, Action Send)> _queue = new BlockingCollection<(string, Action)>();
        private readonly ISevenRoomsClient _client;
        private readonly IRepository _repo;
        private readonly ILog _log;
        private readonly Thread _worker;

        public BasketUpdateService(ISevenRoomsClient client, IRepository repo, ILog log)
        {
            _client = client;
            _repo = repo;
            _log = log;
            // A background thread does not keep the process alive; Dispose is what drains the
            // queue.
            _worker = new Thread(Work) { IsBackground = true, Name = "SevenRooms basket queue" };
            _worker.Start();
        }

        /// <summary>Skipped when the store already has the check number as synced.</summary>
        public void EnqueueAddCheckNumber(string reservationId, string checkNumber)
        {
            _queue.Add(($"add check {checkNumber} to reservation {reservationId}", () =>
            {
                // The check runs when the item runs, not when it is queued. If two adds of check
                // 12 are queued back to back, the first sends and records it, and the second
                // returns here.
                if (_repo.IsCheckNumberSynced(reservationId, checkNumber))
                    return;
                _client.AddCheckNumber(reservationId, checkNumber);
                // Reached only if the client call did not throw.
                _repo.InsertSyncedCheckNumber(reservationId, checkNumber);
            }));
        }

        public void EnqueueRemoveCheckNumber(string reservationId, string checkNumber)
        {
            _queue.Add(($"remove check {checkNumber} from reservation {reservationId}", () =>
            {
                _client.RemoveCheckNumber(reservationId, checkNumber);
                _repo.RemoveSyncedCheckNumber(reservationId, checkNumber);
            }));
        }

        public void EnqueueBasketUpdate(string reservationId, BasketUpdatePayload payload)
        {
            // The caller's payload object itself is changed and later sent, so edits made to it
            // after enqueueing change what is sent.
            payload.ReservationId = reservationId;
            _queue.Add(($"basket of check {payload.CheckNumber} for reservation {reservationId}", () => _client.UpdateBasket(payload)));
        }

        private void Work()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                try
                {
                    item.Send();
                }
                catch (Exception ex)
                {
                    _log.DebugWarn($"Basket queue: {item.Name} failed: {ex.Message}");
                }
            }
        }

        /// <summary>Sends what is still queued, then stops the worker.</summary>
        public void Dispose()
        {
            // Once adding is complete, any further Add throws InvalidOperationException, and the
            // worker's loop ends when the queue is empty.
            _queue.CompleteAdding();
            // Blocks until every item still queued has run.
            _worker.Join();
        }
    }
}
