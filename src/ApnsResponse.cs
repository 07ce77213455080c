/*
 * Holds the immutable outcome of one APNs send. The private constructor is reached only through
 * Successful, which sets Success and leaves the text null, or through Error, which carries a
 * reason and its raw text. JsonConstructor lets Json.NET rebuild serialized instances.
 */
using Newtonsoft.Json;

namespace Bralerio.AppServices.Messaging
{
    public class ApnsResponse
    {
        public ApnsResponseReason Reason { get; }
        public string ReasonString { get; }
        public bool IsSuccessful { get; }

        [JsonConstructor]
        private ApnsResponse(ApnsResponseReason reason, string reasonString, bool isSuccessful)
        {
            Reason = reason;
            ReasonString = reasonString;
            IsSuccessful = isSuccessful;
        }

        public static ApnsResponse Successful() => new ApnsResponse(ApnsResponseReason.Success,
            reasonString: null, isSuccessful: true);

        public static ApnsResponse Error(ApnsResponseReason reason, string reasonString)
                                    => new ApnsResponse(reason, reasonString, isSuccessful: false);
    }
}
