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

        public DateTimeOffset? Timestamp { get; set; }
    }
}
