using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi;
using Resto.Front.Api.StandIn;
using SevenRoomsApi;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    internal static class StandIn
    {
        public static readonly OrderStore Orders = new OrderStore();

        static StandIn()
        {
            PluginContext.Operations = Orders;
            PluginContext.Log = new ConsoleLog();
        }

        public static StandInServer Server(int pageSize = int.MaxValue)
        {
            // The server's credentials come from the same Load as each test's settings, so they
            // match unless a test changes them.
            var settings = SettingsService.Load();
            return StandInServer.StartOnFreePort(Path.Combine(AppContext.BaseDirectory, "reservations.json"),
                settings.ClientId, settings.ClientSecret, pageSize);
        }

        public static SettingsService Settings(StandInServer server)
        {
            var settings = SettingsService.Load();
            settings.ApiUrl = server.Url;
            // A Guid file name gives each call its own empty database.
            settings.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            return settings;
        }

        /// <summary>The HttpClient is set up as the plug-in's start sets it up.</summary>
        public static SevenRoomsClient Client(ISettingsService settings, HttpMessageHandler handler = null)
        {
            // Without a handler a real HttpClientHandler makes network calls; tests pass a handler
            // to script replies instead.
            var http = new HttpClient(handler ?? new HttpClientHandler())
            {
                BaseAddress = new Uri(settings.ApiUrl),
                Timeout = TimeSpan.FromSeconds(SevenRoomsClient.HttpTimeoutSeconds)
            };
            return new SevenRoomsClient(settings, PluginContext.Log, http);
        }
    }
}
