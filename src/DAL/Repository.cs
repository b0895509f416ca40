/*
 * Keeps the plug-in's reservations, synced check numbers, table waits and audit trail in one
 * SQLite file. The constructor creates the four tables when they are absent. After that, each
 * public method runs one parameterized statement, through Execute or, for GetReservation, through
 * Command and a reader. Each call uses a connection that is opened and closed within it. Null
 * arguments are bound as SQL NULL, and an UPDATE for an id that has no row changes nothing and
 * raises no error.
 */
using System;
using Microsoft.Data.Sqlite;
using Resto.Front.Api.SevenRoomsPlugin.Data;
using Resto.Front.Api.SevenRoomsPlugin.DAL.Entities;
using Resto.Front.Api.SevenRoomsPlugin.Enums;
using Resto.Front.Api.SevenRoomsPlugin.Extensions;

namespace Resto.Front.Api.SevenRoomsPlugin.DAL
{
    /// <summary>
    /// The SQLite store; each call opens its own connection, so several threads can use it.
    /// </summary>
    internal sealed class Repository : IRepository
    {
        /// <summary>
        /// match_state defaults to 'New', so a row first written by UpsertReservation still holds a
        /// name that GetReservation can parse. The composite primary keys are what make INSERT OR
        /// IGNORE skip a pair that is already stored.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS reservations (
    id TEXT PRIMARY KEY, reference_code TEXT, sr_status TEXT, tables_json TEXT,
    syrve_order_id TEXT, syrve_check_number TEXT, match_state TEXT NOT NULL DEFAULT 'New',
    manual_lock INTEGER NOT NULL DEFAULT 0, manual_lock_until TEXT);
CREATE TABLE IF NOT EXISTS synced_check_numbers (
    reservation_id TEXT NOT NULL, check_number TEXT NOT NULL, PRIMARY KEY (reservation_id, check_number));
CREATE TABLE IF NOT EXISTS table_waits (
    reservation_id TEXT NOT NULL, table_number TEXT NOT NULL, PRIMARY KEY (reservation_id, table_number));
CREATE TABLE IF NOT EXISTS audit_log (
    id INTEGER PRIMARY KEY AUTOINCREMENT, created_at TEXT NOT NULL, action TEXT, reservation_id TEXT,
    order_number TEXT, check_number TEXT, employee_name TEXT, employee_id TEXT, reference_code TEXT, details TEXT);";

        private readonly string _connectionString;

        public Repository(string databasePath)
        {
            // Only DataSource is set, so every other connection option keeps its
            // Microsoft.Data.Sqlite default.
            _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
            // CREATE TABLE IF NOT EXISTS leaves an existing database and its rows as they are.
            // This step must come first, because every other method assumes the tables exist.
            Execute(Schema);
        }

        public void UpsertReservation(string reservationId, string referenceCode, string status, string tablesJson)
        {
            // A new id gets a row whose link and lock columns take their defaults. For an id
            // already stored, only the three service fields are replaced, so the order link, match
            // state and manual lock survive a sync.
            Execute(@"INSERT INTO reservations (id, reference_code, sr_status, tables_json) VALUES ($id, $ref, $status, $tables)
ON CONFLICT(id) DO UPDATE SET reference_code = excluded.reference_code, sr_status = excluded.sr_status, tables_json = excluded.tables_json",
                ("$id", reservationId), ("$ref", referenceCode), ("$status", status), ("$tables", tablesJson));
        }

        public void UpdateReservationLink(string reservationId, string orderId, string orderNumber, MatchState state)
        {
            // The state is stored by its enum name, for example "WaitingTableOpen", which is the
            // form GetReservation parses back.
            Execute("UPDATE reservations SET syrve_order_id = $order, syrve_check_number = $number, match_state = $state WHERE id = $id",
                ("$id", reservationId), ("$order", orderId), ("$number", orderNumber), ("$state", state.ToString()));
        }

        public void SetManualLock(string reservationId, bool locked, string lockedUntil = null)
        {
            // The bool is bound as 1 or 0 to fit the INTEGER column. A null lockedUntil clears the
            // column.
            Execute("UPDATE reservations SET manual_lock = $locked, manual_lock_until = $until WHERE id = $id",
                ("$id", reservationId), ("$locked", locked), ("$until", lockedUntil));
        }

        public ReservationEntity GetReservation(string reservationId)
        {
            using (var connection = Open())
            using (var command = Command(connection, @"SELECT id, reference_code, sr_status, tables_json, syrve_order_id,
syrve_check_number, match_state, manual_lock, manual_lock_until FROM reservations WHERE id = $id", ("$id", reservationId)))
            using (var reader = command.ExecuteReader())
            {
                // An unknown id gives null instead of an entity.
                if (!reader.Read())
                    return null;

                // Maps SQL NULL to a null string.
                string Text(int i) => reader.IsDBNull(i) ? null : reader.GetString(i);
                // Enum.Parse throws if match_state holds text that is not a MatchState name. A
                // nonzero manual_lock reads as true.
                return new ReservationEntity
                {
                    Id = Text(0),
                    ReferenceCode = Text(1),
                    SrStatus = Text(2),
                    TablesJson = Text(3),
                    SyrveOrderId = Text(4),
                    SyrveCheckNumber = Text(5),
                    MatchState = (MatchState)Enum.Parse(typeof(MatchState), Text(6)),
                    ManualLock = reader.GetInt64(7) != 0,
                    ManualLockUntil = Text(8)
                };
            }
        }

        public bool IsCheckNumberSynced(string reservationId, string checkNumber)
        {
            // COUNT(*) comes back boxed, so Convert.ToInt64 reads it. Because of the primary key,
            // the count can only be 0 or 1.
            return Convert.ToInt64(Execute("SELECT COUNT(*) FROM synced_check_numbers WHERE reservation_id = $id AND check_number = $check",
                ("$id", reservationId), ("$check", checkNumber))) > 0;
        }

        public void InsertSyncedCheckNumber(string reservationId, string checkNumber)
        {
            // Adding a pair a second time does nothing.
            Execute("INSERT OR IGNORE INTO synced_check_numbers (reservation_id, check_number) VALUES ($id, $check)",
                ("$id", reservationId), ("$check", checkNumber));
        }

        public void RemoveSyncedCheckNumber(string reservationId, string checkNumber)
        {
            // Deleting a pair that is not stored does nothing.
            Execute("DELETE FROM synced_check_numbers WHERE reservation_id = $id AND check_number = $check",
                ("$id", reservationId), ("$check", checkNumber));
        }

        public void InsertTableWait(string reservationId, string tableNumber)
        {
            // A repeated reservation and table pair is ignored.
            Execute("INSERT OR IGNORE INTO table_waits (reservation_id, table_number) VALUES ($id, $table)",
                ("$id", reservationId), ("$table", tableNumber));
        }

        public void LogAudit(AuditEntry entry)
        {
            // created_at is UTC in yyyy-MM-ddTHH:mm:ss text, so rows sort by time as text. Entries
            // made within the same second share that time, and only id tells their order.
            Execute(@"INSERT INTO audit_log (created_at, action, reservation_id, order_number, check_number, employee_name,
employee_id, reference_code, details) VALUES ($at, $action, $id, $order, $check, $employee, $employeeId, $ref, $details)",
                ("$at", DateTime.UtcNow.ToSortable()), ("$action", entry.Action), ("$id", entry.ReservationId),
                ("$order", entry.OrderNumber), ("$check", entry.CheckNumber), ("$employee", entry.EmployeeName),
                ("$employeeId", entry.EmployeeId), ("$ref", entry.ReferenceCode), ("$details", entry.Details));
        }

        /// <summary>
        /// The caller owns the opened connection and must dispose it.
        /// </summary>
        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Returns the first column of the first row, or null for statements that give no rows.
        /// Only IsCheckNumberSynced reads the result.
        /// </summary>
        private object Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, parameters))
                return command.ExecuteScalar();
        }
    }
}
