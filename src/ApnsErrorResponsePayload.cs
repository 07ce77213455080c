/*
 * Maps the JSON error body APNs returns. The "reason" text is kept as sent and parsed on each read
 * into ApnsResponseReason, falling back to Unknown. The "timestamp" passes through
 * UnixMillisecondsConverter, which turns an integer into a DateTimeOffset counted in milliseconds
 * since the Unix epoch and hands any other token back to the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Bralerio.AppServices.Messaging
{
    public class ApnsErrorResponsePayload
    {
        
        [JsonProperty("reason")]
        public string ReasonRaw { get; set; }

        [JsonIgnore]
        public ApnsResponseReason Reason => Enum.TryParse(ReasonRaw, out ApnsResponseReason response)
                                        ? response
                                         : ApnsResponseReason.Unknown;

        [JsonConverter(typeof(UnixMillisecondsConverter))]
        public DateTimeOffset? Timestamp { get; set; }
    }

    /// <summary>
    /// Reads the timestamp APNs gives as milliseconds since 1970; a date text or null reads as before
    /// </summary>
    internal class UnixMillisecondsConverter : JsonConverter<DateTimeOffset?>
    {
        public override DateTimeOffset? ReadJson(JsonReader reader, Type objectType, DateTimeOffset? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
                return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(reader.Value));
            return serializer.Deserialize<DateTimeOffset?>(reader);
        }

        public override void WriteJson(JsonWriter writer, DateTimeOffset? value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToUnixTimeMilliseconds());
        }
    }
}
