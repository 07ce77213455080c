/*
 * Tests WMMessageLibDAL.SendSMS one message at a time. The comma-separated MobiNo is split, and
 * each number is sent and logged on its own row with a gateway GUID as the response, the sender id
 * BRLRIO, and " - Bralerio" appended to the text. Send returns the DAL and passes the boolean
 * result out.
 */
using System.Collections.Generic;
using Xunit;

namespace Bralerio.AppServices.Messaging.Tests
{
    public class SmsTests
    {
        private static WMMessageLibDAL Send(WMMessageInfo message, out bool result)
        {
            Helper.Start();
            var messageLib = new WMMessageLibDAL();
            result = messageLib.SendSMS(new List<WMMessageInfo> { message });
            return messageLib;
        }

        [Fact]
        public void SendSmsSendsEachNumberThroughTheGatewayAndLogsItsGuid()
        {
            string text = Helper.Unique("Your OTP");
            Send(new WMMessageInfo { MobiNo = "5550101,5550102", Message = text }, out bool result);
            Assert.True(result);
            Assert.Matches("^S\\|[0-9a-f-]{36}\\|BRLRIO\\|5550102\\|$", Helper.Log(text + " - Bralerio"));
            // Helper.Log above checks only the second number's row, so this direct count confirms
            // that the first number was also sent and got a response.
            Assert.Equal("1", Helper.Query("SELECT COUNT(*) FROM MessageLog WHERE SendTo = '5550101' AND StatusFlag = 'S' AND StatusResp <> ''"));
        }

        [Fact]
        public void SenderIdFallsBackToTheAppSettingAndTheBrandNameIsLeftOutWhenEmpty()
        {
            string text = Helper.Unique("Fallback sender");
            // With settings 41 and 116 blanked, the expected sender becomes WMSMS, and the query
            // below expects no stored text carrying a " - " suffix.
            using (Helper.Setting(41, ""))
            using (Helper.Setting(116, ""))
                Send(new WMMessageInfo { MobiNo = "5550103", Message = text }, out _);
            Assert.Matches("^S\\|[0-9a-f-]{36}\\|WMSMS\\|5550103\\|$", Helper.Log(text));
            Assert.Equal("", Helper.Query("SELECT d.MessageText FROM MessageLogDetail d WHERE d.MessageText LIKE CONCAT(@value, ' - %')", text));
        }

        [Fact]
        public void AnEmptyNumberIsRefusedByTheGatewayAndLoggedFailed()
        {
            string text = Helper.Unique("Trailing comma");
            // The trailing comma yields an empty second number. The gateway refuses it, so the row
            // has status F, no response and no recipient, and the whole call returns false.
            Send(new WMMessageInfo { MobiNo = "5550104,", Message = text }, out bool result);
            Assert.False(result);
            Assert.Equal("F||BRLRIO||", Helper.Log(text));
        }

        [Fact]
        public void TheShortLinkReplacesTheUrlTag()
        {
            string text = Helper.Unique("Statement at");
            Send(new WMMessageInfo { MobiNo = "5550105", Message = text + " <url>", useURLShortner = true,
                longURL = "https://portal.example/statements/2026/12?client=42" }, out bool result);
            Assert.True(result);
            string message = Helper.Query("SELECT d.MessageText FROM MessageLogDetail d WHERE d.MessageText LIKE CONCAT(@value, '%')", text);
            // The <url> tag is replaced by a seven-character goo.gl link, and the brand suffix
            // still follows.
            Assert.Matches("^" + text + " https://goo.gl/[0-9a-z]{7} - Bralerio$", message);
        }
    }
}
