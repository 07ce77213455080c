/*
 * Exercises WMMessageLogDAL directly: an entry saved as type N with status P is listed by
 * GetMessageLog("N"), and once UpdateLog sets status S it is no longer listed, while its stored
 * row keeps the new status, response and text.
 */
using System.Linq;
using Bralerio.AppServices.Messaging;
using Xunit;

namespace Bralerio.AppServices.Messaging.Tests
{
    public class MessageLogTests
    {
        [Fact]
        public void SavedEntryIsListedAsPendingUntilUpdated()
        {
            Helper.Start();
            WMMessageLogDAL log = new WMMessageLogDAL();
            int logID = log.SaveLog(new WMMessageLogInfo { Type = "N", StatusFlag = "P", Message = "log test", To = "token-1", Subject = "s" });
            Assert.NotEqual(0, logID);

            WMMessageLogInfo entry = log.GetMessageLog("N").Single(e => e.LogID == logID);
            Assert.Equal("log test", entry.Message);
            Assert.Equal("token-1", entry.To);

            entry.StatusFlag = "S";
            entry.StatusResp = "done";
            log.UpdateLog(entry);
            // The ?? guard lets the check pass even if GetMessageLog returns null when no N entry
            // is pending.
            Assert.DoesNotContain(log.GetMessageLog("N") ?? new System.Collections.Generic.List<WMMessageLogInfo>(), e => e.LogID == logID);
            Assert.Equal("S|done|log test", Helper.Row(logID));
        }
    }
}
