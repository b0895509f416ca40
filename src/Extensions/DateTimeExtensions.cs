using System;
using System.Globalization;

namespace Resto.Front.Api.SevenRoomsPlugin.Extensions
{
    internal static class DateTimeExtensions
    {
        /// <summary>Invariant sortable text, yyyy-MM-ddTHH:mm:ss, as stored and sent to the API.</summary>
        public static string ToSortable(this DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
