/*
 * Json.NET fills an instance of this class straight from settings.json, which is read from the
 * folder of the assembly that holds it. The public setters are there for the deserializer, while
 * the interface exposes the values read-only. Keys missing from the file keep the initializers:
 * empty strings for the API fields and an empty status list; the remaining properties are zero,
 * false, Disabled or null.
 */
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.SevenRoomsPlugin.Enums;

namespace Resto.Front.Api.SevenRoomsPlugin.Services.Cfg
{
    /// <summary>The plug-in's settings, read from settings.json beside its assembly.</summary>
    internal sealed class SettingsService : ISettingsService
    {
        public string ApiUrl { get; set; } = "";
        public string ClientId { get; set; } = "";
        public string ClientSecret { get; set; } = "";
        public string VenueGroupId { get; set; } = "";
        public string VenueId { get; set; } = "";
        public string PosId { get; set; } = "";
        public string DatabasePath { get; set; }
        public int SyncIntervalSeconds { get; set; }
        public bool ExtendedLogs { get; set; }
        public int ManualLockHours { get; set; }
        public bool AllowRemoveCheckNumberOnUnlink { get; set; }
        public IntegrationMode AutoTableOpenMode { get; set; }
        public string[] ReservationArrivedStatuses { get; set; } = new string[0];

        public static SettingsService Load()
        {
            var dir = Path.GetDirectoryName(typeof(SettingsService).Assembly.Location);
            // A missing settings.json makes ReadAllText throw, so the plug-in is not built.
            return JsonConvert.DeserializeObject<SettingsService>(File.ReadAllText(Path.Combine(dir, "settings.json")));
        }
    }
}
