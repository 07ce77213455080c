using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Bralerio.AppServices.Messaging.Tests
{
    public class MailTests
    {
        private static bool Send(string to, string text, int serverType = 0, string subject = "Statement", string[] attachments = null)
        {
            Helper.Start();
            return new WMMessageLibDAL().SendMail(new List<WMMessageInfo> {
                new WMMessageInfo { To = to, Subject = subject, Message = text, EmailServerType = serverType, mailAttachment = attachments } });
        }

        [Fact]
        public void SendMailSendsThroughTheConfiguredSmtpServerAndLogsSent()
        {
            string text = Helper.Unique("Your statement");
            Assert.True(Send("client@example.com", text));
            Assert.Contains("To: client@example.com", Helper.Mail(text));
            // 45 = 0: the address of setting 6, copied in Bcc while 84 is 1.
            Assert.Equal("S||advisor@bralerio.test|client@example.com|advisor@bralerio.test", Helper.Log(text));
        }

        [Fact]
        public void ServerTypeOneGoesToTheMailApiAndAnErrorAnswerKeepsTheEntryPending()
        {
            string text = Helper.Unique("Through the API");
            Assert.True(Send("client@example.com", text, 1));
            Assert.Matches("^S\\|\\{\"status\":\"success\",\"message_id\":\"[0-9a-f]{32}\"", Helper.Log(text));

            string noSubject = Helper.Unique("No subject");
            Assert.False(Send("client@example.com", noSubject, 1, subject: ""));
            Assert.StartsWith("P|{\"status\":\"ERROR\",\"message\":\"subject is missing\"}", Helper.Log(noSubject));

            // Base64 "+/8=": its plus sign reaches the API as a plus sign.
            string attachment = Path.Combine(Path.GetTempPath(), "statement.bin");
            File.WriteAllBytes(attachment, new byte[] { 0xFB, 0xFF });
            string attached = Helper.Unique("With an attachment");
            Assert.True(Send("client@example.com", attached, 1, attachments: new[] { attachment }));
            Assert.StartsWith("S|{\"status\":\"success\"", Helper.Log(attached));
        }

        [Fact]
        public void ServerTypeTwoUsesTheUsersSmtpSettingsWithTheDecryptedPassword()
        {
            string text = Helper.Unique("Through the user's server");
            Assert.True(Send("client@example.com", text, 2));
            Assert.NotNull(Helper.Mail(text));

            // A NULL first row (the host) leaves the port and the rest read; the host falls back to the configuration's.
            string noHost = Helper.Unique("No host setting");
            using (Helper.Setting(86, null))
                Assert.True(Send("client@example.com", noHost, 2));
            Assert.NotNull(Helper.Mail(noHost));

            string badPassword = Helper.Unique("Undecryptable password");
            using (Helper.Setting(89, "not base64!"))
                Assert.False(Send("client@example.com", badPassword, 2));
            Assert.StartsWith("P|ERROR ", Helper.Log(badPassword));

            string wrongPort = Helper.Unique("Wrong port");
            using (Helper.Setting(87, "1"))
                Assert.False(Send("client@example.com", wrongPort, 2));
            Assert.Null(Helper.Mail(wrongPort));
        }

        [Fact]
        public void AFileEncryptedOrDecryptedOverALongerOneHoldsOnlyTheNewContent()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Helper.Unique("security").Replace(' ', '-'))).FullName;
            string plain = Path.Combine(dir, "plain.txt"), encrypted = Path.Combine(dir, "encrypted.bin"), decrypted = Path.Combine(dir, "decrypted.txt");
            File.WriteAllText(plain, "SMTP password");
            File.WriteAllText(encrypted, new string('x', 1000));
            File.WriteAllText(decrypted, new string('x', 1000));
            var security = new Bralerio.Shared.Security();
            security.EncryptFile256("DECRYPTION_KEY_PLACEHOLDER", plain, encrypted);
            security.DecryptFile256("DECRYPTION_KEY_PLACEHOLDER", encrypted, decrypted);
            Assert.Equal("SMTP password", File.ReadAllText(decrypted));
        }

        [Fact]
        public void SenderAndBccFollowTheSettings()
        {
            string noCopy = Helper.Unique("No copy");
            using (Helper.Setting(84, "0"))
                Assert.True(Send("client@example.com", noCopy));
            Assert.EndsWith("|advisor@bralerio.test|client@example.com|", Helper.Log(noCopy));

            // 45 = 1: the no-reply address made from setting 44, never copied.
            string noReply = Helper.Unique("No-reply sender");
            using (Helper.Setting(45, "1"))
                Assert.True(Send("client@example.com", noReply));
            Assert.EndsWith("|noreply.bralerio@portal.example|client@example.com|", Helper.Log(noReply));
            Assert.Contains("From: \"Bralerio Advisors\" <noreply.bralerio@portal.example>", Helper.Mail(noReply));
        }

        [Fact]
        public void EachMailOfABatchGoesToItsOwnCopiesOnly()
        {
            string first = Helper.Unique("With a copy"), second = Helper.Unique("Without a copy");
            Helper.Start();
            Assert.True(new WMMessageLibDAL().SendMail(new List<WMMessageInfo> {
                new WMMessageInfo { To = "client@example.com", Cc = "cc@example.com", Subject = "Statement", Message = first },
                new WMMessageInfo { To = "other@example.com", Subject = "Statement", Message = second } }));
            Assert.Contains("cc@example.com", Helper.Mail(first));
            Assert.DoesNotContain("cc@example.com", Helper.Mail(second));
        }

        [Fact]
        public void ALogoMailIsSentWhenOnlyTwoSignatureSettingsExist()
        {
            // User 2 has only settings 6 and 7 of the signature's 6 to 12.
            Helper.Query("INSERT IGNORE INTO UserSettings (UserID, AppModeID, SettMastID, SettValue) VALUES (2, 4, 6, 'second.advisor@bralerio.test'), (2, 4, 7, 'Second Advisor')");
            string text = Helper.Unique("Two signature settings");
            Helper.Start();
            System.Web.HttpContext.Current.Session["UserID"] = 2;
            Assert.True(new WMMessageLibDAL().SendMail(new List<WMMessageInfo> {
                new WMMessageInfo { To = "client@example.com", Subject = "Statement", Message = text, ShowLogo = true } }));
            Assert.NotNull(Helper.Mail(text));
        }

        [Fact]
        public void EachSendOfAMinuteKeepsItsTraceAndAMissingTraceFolderFailsNoSend()
        {
            string folder = Path.Combine(Environment.CurrentDirectory, "D:", "WindowsServices", "Scheduler_log", "Batch1");
            string first = Helper.Unique("First traced"), second = Helper.Unique("Second traced");
            Assert.True(Send("client@example.com", first));
            Assert.True(Send("client@example.com", second));
            string traces = string.Concat(Directory.GetFiles(folder).Select(File.ReadAllText));
            Assert.Contains(first, traces);
            Assert.Contains(second, traces);

            string noFolder = Helper.Unique("No trace folder");
            Directory.Move(folder, folder + ".away");
            try
            {
                Assert.True(Send("client@example.com", noFolder));
            }
            finally
            {
                Directory.Move(folder + ".away", folder);
            }
            Assert.StartsWith("S|", Helper.Log(noFolder));
        }

        [Fact]
        public void DemoSessionSendsToTheSessionsOwnAddress()
        {
            string text = Helper.Unique("Demo");
            Helper.Start();
            System.Web.HttpContext.Current.Session["IsDemo"] = true;
            System.Web.HttpContext.Current.Session["UserEmail"] = "demo.user@example.com";
            Assert.True(new WMMessageLibDAL().SendMail(new List<WMMessageInfo> {
                new WMMessageInfo { To = "client@example.com", Cc = "cc@example.com", Subject = "Statement", Message = text } }));
            Assert.Contains("To: demo.user@example.com", Helper.Mail(text));
            Assert.DoesNotContain("cc@example.com", Helper.Mail(text));
        }
    }
}
