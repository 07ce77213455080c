/*
 * Covers the queued path. SaveMessageLog stores each message as a pending entry, and
 * WMWinService.ProcessMessageLog later sends the pending entries by type (S for SMS, M for mail, N
 * for push) and writes each outcome back to its entry. Every test tags its text with Helper.Unique
 * so that its own rows can be found among the others.
 */
using System.Collections.Generic;
using Xunit;

namespace Bralerio.AppServices.Messaging.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The same recipient goes into both MobiNo and To, so one helper serves SMS, mail and
        /// Android. An iOS entry passes null there and gives its token as toIOS.
        /// </summary>
        private static void Queue(string type, string to, string text, string toIOS = null)
        {
            Assert.True(new WMMessageLibDAL().SaveMessageLog(new List<WMMessageInfo> {
                new WMMessageInfo { MessageType = type, MobiNo = to, To = to, ToIOS = toIOS, Subject = "Queued", Message = text } }));
        }

        [Fact]
        public void SaveMessageLogQueuesPendingEntries()
        {
            Helper.Start();
            string text = Helper.Unique("Queued SMS");
            Queue("S", "5550110", text);
            // Nothing is sent yet, so the row is P with an empty response and sender, and the
            // number sits in the recipient field.
            Assert.Equal("P|||5550110|", Helper.Log(text));
        }

        [Fact]
        public void APassSendsWhatIsQueuedAndStoresEachResult()
        {
            Helper.Start();
            string sms = Helper.Unique("Pass SMS"), mail = Helper.Unique("Pass mail");
            string android = Helper.Unique("Pass Android"), iOS = Helper.Unique("Pass iOS");
            Queue("S", "5550111", sms);
            Queue("M", "client@example.com", mail);
            Queue("N", "android-token-2", android);
            Queue("N", null, iOS, NotificationTests.IOSToken);

            new WMWinService().ProcessMessageLog();

            Assert.Matches("^S\\|[0-9a-f-]{36}\\|BRLRIO\\|5550111\\|$", Helper.Log(sms));
            Assert.StartsWith("S||advisor@bralerio.test|client@example.com|", Helper.Log(mail));
            Assert.NotNull(Helper.Mail(mail));
            Assert.Matches("^S\\|\\{\"multicast_id\":", Helper.Log(android));
            // The iOS entry does not take the Android entry's FCM answer.
            Assert.StartsWith("S||", Helper.Log(iOS));
        }

        [Fact]
        public void AFailedEntryKeepsItsErrorAndThePassGoesOn()
        {
            Helper.Start();
            string refused = Helper.Unique("Refused by SMTP"), invalid = Helper.Unique("Invalid address"), good = Helper.Unique("Good mail");
            Queue("M", "ünïcode@example.com", refused);
            Queue("M", "not an address", invalid);
            Queue("M", "client@example.com", good);

            new WMWinService().ProcessMessageLog();

            // An SMTP refusal leaves the entry at P rather than F, with "ERROR : " and the error
            // text as its response.
            Assert.StartsWith("P|ERROR : ", Helper.Log(refused));
            Assert.Contains("The specified string is not in the form required for an e-mail address.", Helper.Log(invalid));
            // The good mail is queued last, so its S status shows that the pass went on past both
            // failures.
            Assert.StartsWith("S|", Helper.Log(good));
        }
    }
}
