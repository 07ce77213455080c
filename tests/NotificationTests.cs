/*
 * Tests WMMessageLibDAL.SendNotification on both push routes: a To token is sent through FCM and a
 * ToIOS token through APNs, and each send leaves a log row that starts with S or F and holds the
 * service's answer. A message with neither token, or with a token APNs rejects, makes the call
 * return false. A separate test reads an APNs error body with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Bralerio.AppServices.Messaging.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Thirty-two 'a' and thirty-two '7' make 64 hex digits, which is the shape of an APNs
        /// device token. It is internal so that ServiceTests can queue an iOS entry with it.
        /// </summary>
        internal static readonly string IOSToken = new string('a', 32) + new string('7', 32);

        private static bool Send(WMMessageInfo message)
        {
            Helper.Start();
            return new WMMessageLibDAL().SendNotification(new List<WMMessageInfo> { message });
        }

        [Fact]
        public void SendNotificationReachesFcmAndApns()
        {
            string android = Helper.Unique("Android alert");
            Assert.True(Send(new WMMessageInfo { To = "android-token-1", Message = android }));
            Assert.Matches("^S\\|\\{\"multicast_id\":[0-9]+,\"success\":1", Helper.Log(android));

            // No key id, team id or bundle id given: the fixed ones are used.
            string iOS = Helper.Unique("iOS alert");
            Assert.True(Send(new WMMessageInfo { ToIOS = IOSToken, Message = iOS }));
            Assert.StartsWith("S|An alert push has been successfully sent!|", Helper.Log(iOS));
        }

        [Fact]
        public void NoTokenOrAnApnsRejectionIsLoggedFailed()
        {
            string noToken = Helper.Unique("Nowhere");
            Assert.False(Send(new WMMessageInfo { Message = noToken }));
            Assert.StartsWith("F|", Helper.Log(noToken));

            string badToken = Helper.Unique("Bad token");
            Assert.False(Send(new WMMessageInfo { ToIOS = "not-a-device-token", Message = badToken }));
            Assert.Contains("BadDeviceToken", Helper.Log(badToken));
            Assert.StartsWith("F|", Helper.Log(badToken));
        }

        [Fact]
        public void AnApnsErrorWithItsTimestampInMillisecondsIsRead()
        {
            // The timestamp is in milliseconds, and the date assertion checks that it is converted
            // as milliseconds rather than as seconds.
            var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<ApnsErrorResponsePayload>("{\"reason\":\"Unregistered\",\"timestamp\":1766059200000}");
            Assert.Equal(ApnsResponseReason.Unregistered, payload.Reason);
            Assert.Equal(new DateTimeOffset(2025, 12, 18, 12, 0, 0, TimeSpan.Zero), payload.Timestamp);
        }
    }
}
