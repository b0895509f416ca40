/*
 * Reads a JSON value into a list of strings, whether it arrives as a single value or as an array.
 * Writing always produces an ordinary JSON array, or null for a null list, so a single value read
 * in is written back as a one-item array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO
{
    /// <summary>
    /// Handles JSON fields that can be either a single string or an array of strings.
    /// </summary>
    internal sealed class SingleOrArrayConverter : JsonConverter<List<string>>
    {
        public override List<string> ReadJson(JsonReader reader, Type objectType, List<string> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // Examples: ["a","b"] gives a two-item list, "a" gives ["a"], null gives null, and a
            // number such as 5 gives ["5"] through the default branch.
            switch (token.Type)
            {
                case JTokenType.Array:
                    return token.ToObject<List<string>>();
                case JTokenType.String:
                    return new List<string> { token.ToString() };
                case JTokenType.None:
                case JTokenType.Null:
                    return null;
                default:
                    return new List<string> { token.ToString() };
            }
        }

        public override void WriteJson(JsonWriter writer, List<string> value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
