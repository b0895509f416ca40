using System;
using System.Net.Http;
using Resto.Front.Api.SevenRoomsPlugin.DAL;
using Resto.Front.Api.SevenRoomsPlugin.Services;
using Resto.Front.Api.SevenRoomsPlugin.Services.Cfg;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi;

namespace Resto.Front.Api.SevenRoomsPlugin
{
    /// <summary>
    /// The plug-in as the host creates it: reads settings.json, authenticates with the reservation
    /// service, starts the basket queue and the reservation sync, and hands on the link service.
    /// </summary>
    public sealed class SevenRoomsPlugin : IFrontPlugin
    {
        private readonly HttpClient _http;
        private readonly BasketUpdateService _basketService;
        private readonly ReservationSyncService _syncService;

        public SevenRoomsPlugin()
            : this(SettingsService.Load())
        {
        }

        internal SevenRoomsPlugin(ISettingsService settings)
        {
            var repo = new Repository(settings.DatabasePath);
            _http = new HttpClient
            {
                BaseAddress = new Uri(settings.ApiUrl),
                Timeout = TimeSpan.FromSeconds(SevenRoomsClient.HttpTimeoutSeconds)
            };
            var client = new SevenRoomsClient(settings, PluginContext.Log, _http);
            client.Authenticate();

            _basketService = new BasketUpdateService(client, repo, PluginContext.Log);
            _syncService = new ReservationSyncService(client, repo, PluginContext.Log, settings.SyncIntervalSeconds);
            _syncService.Start();
            ReservationLinkService = new ReservationLinkService(repo, _basketService, settings, PluginContext.Log);
        }

        /// <summary>Manual link and unlink, for the POS-side screen.</summary>
        public IReservationLinkService ReservationLinkService { get; }

        public void Dispose()
        {
            _syncService.Dispose();
            _basketService.Dispose();
            _http.Dispose();
        }
    }
}
