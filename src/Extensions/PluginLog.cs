using System.Net.Http;
using Newtonsoft.Json;

namespace Resto.Front.Api.SevenRoomsPlugin.Extensions
{
    /// <summary>The plug-in's log entries, always written to the host's log.</summary>
    internal static class PluginLog
    {
        public static void DebugInfo(this ILog log, string message)
        {
            log.Info(message);
        }

        public static void DebugWarn(this ILog log, string message)
        {
            log.Warn(message);
        }

        /// <summary>The value is written as JSON; a response message, which cannot be serialized, as its text.</summary>
        public static void DebugInfo(this ILog log, string title, object value)
        {
            var text = value is HttpResponseMessage ? value.ToString() : JsonConvert.SerializeObject(value);
            log.Info($"{title}: {text}");
        }

        public static void DebugHttpRequestMessageInfo(this ILog log, HttpRequestMessage request)
        {
            var body = request.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
            log.Info(body == null ? $"{request.Method} {request.RequestUri}" : $"{request.Method} {request.RequestUri} {body}");
        }
    }
}
