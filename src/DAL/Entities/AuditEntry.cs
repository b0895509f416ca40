/*
 * One row of the audit_log table as Repository.LogAudit writes it; every field is free text, and a
 * null one is stored as SQL NULL.
 */
namespace Resto.Front.Api.SevenRoomsPlugin.DAL.Entities
{
    internal sealed class AuditEntry
    {
        public string Action { get; set; }
        public string ReservationId { get; set; }
        public string OrderNumber { get; set; }
        public string CheckNumber { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeId { get; set; }
        public string ReferenceCode { get; set; }
        public string Details { get; set; }
    }
}
