/*
 * Start runs one sync on the calling thread, and a System.Threading.Timer then repeats it every
 * interval. Each run pages through SearchReservations by cursor until no cursor comes back,
 * upserting every reservation on each page. The start time is recorded only after every page
 * succeeds, so a failed run's window is searched again on the next run. Runs never overlap, and
 * Dispose waits for a run that is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api.SevenRoomsPlugin.Data;
using Resto.Front.Api.SevenRoomsPlugin.Extensions;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>
    /// Copies the service's reservations into the store, each run taking what changed since the
    /// previous run began; the link columns are never written here.
    /// </summary>
    internal sealed class ReservationSyncService : IDisposable
    {
        private readonly ISevenRoomsClient _client;
        private readonly IRepository _repo;
        private readonly ILog _log;
        private readonly int _intervalSeconds;
        private readonly object _runLock = new object();
        /// <summary>
        /// Null until the first run completes.
        /// </summary>
        private string _lastRunStart;
        private Timer _timer;
        private bool _disposed;

        public ReservationSyncService(ISevenRoomsClient client, IRepository repo, ILog log, int intervalSeconds)
        {
            _client = client;
            _repo = repo;
            _log = log;
            _intervalSeconds = intervalSeconds;
        }

        /// <summary>The first run is done before returning.</summary>
        public void Start()
        {
            // Tick catches failures, so Start returns even when the first sync fails. With an
            // interval of 0, the timer fires once at once and does not repeat.
            Tick();
            var interval = TimeSpan.FromSeconds(_intervalSeconds);
            _timer = new Timer(_ => Tick(), null, interval, interval);
        }

        internal void RunOnce()
        {
            // Taken before the first page, so a change made during the run still falls in the next
            // run's window.
            var startedAt = DateTime.UtcNow.ToSortable();
            string cursor = null;
            do
            {
                // Every page uses the same since value; only the cursor moves.
                var page = _client.SearchReservations(_lastRunStart, cursor: cursor);
                // A missing page or result list counts as empty.
                foreach (var reservation in page?.Data?.Results ?? new List<SevenRoomsApi.DTO.Reservations.Reservation>())
                {
                    // Missing tables are stored as "[]".
                    _repo.UpsertReservation(reservation.Id, reservation.ReferenceCode, reservation.Status,
                        JsonConvert.SerializeObject(reservation.TableNumbers ?? new List<string>()));
                }

                // A null or empty cursor ends the run.
                cursor = page?.Data?.Cursor;
            } while (!string.IsNullOrEmpty(cursor));

            // An exception on any page skips this line.
            _lastRunStart = startedAt;
        }

        /// <summary>Skipped while a run is going; a failed run is logged and tried again.</summary>
        private void Tick()
        {
            // A tick that comes while a run holds the lock returns at once and does not wait.
            if (!Monitor.TryEnter(_runLock))
                return;
            try
            {
                // Checked under the lock, so a timer callback already under way when Dispose runs
                // does nothing.
                if (!_disposed)
                    RunOnce();
            }
            catch (Exception ex)
            {
                _log.DebugWarn($"Reservation sync failed: {ex.Message}");
            }
            finally
            {
                Monitor.Exit(_runLock);
            }
        }

        public void Dispose()
        {
            // Unlike Tick, this waits for a running sync to finish before it stops the timer.
            lock (_runLock)
            {
                _disposed = true;
                _timer?.Dispose();
            }
        }
    }
}
