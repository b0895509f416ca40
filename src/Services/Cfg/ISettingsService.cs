/*
 * A read-only view of the plug-in's settings as SettingsService loads them; SevenRoomsPlugin reads
 * DatabasePath, ApiUrl and SyncIntervalSeconds from it when it starts.
 */
using Resto.Front.Api.SevenRoomsPlugin.Enums;

namespace Resto.Front.Api.SevenRoomsPlugin.Services.Cfg
{
    internal interface ISettingsService
    {
        string ApiUrl { get; }
        string ClientId { get; }
        string ClientSecret { get; }
        string VenueGroupId { get; }
        string VenueId { get; }
        string PosId { get; }
        string DatabasePath { get; }
        int SyncIntervalSeconds { get; }
        bool ExtendedLogs { get; }
        int ManualLockHours { get; }
        bool AllowRemoveCheckNumberOnUnlink { get; }
        IntegrationMode AutoTableOpenMode { get; }
        string[] ReservationArrivedStatuses { get; }
    }
}
