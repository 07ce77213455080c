using System;
using System.IO;
using System.Linq;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bralerio.AppServices.Messaging.Tests
{
    /// <summary>
    /// Sets up the thread as the service's start does, and reads what the jobs left in the database
    /// and in the SMTP server's mailbox.
    /// </summary>
    internal static class Helper
    {
        internal static void Start()
        {
            WMWinServiceStart.SetUpContext(AppDomain.CurrentDomain.BaseDirectory);
        }

        internal static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>StatusFlag|StatusResp|SendFrom|SendTo|Bcc of the newest log entry with the text.</summary>
        internal static string Log(string messageText)
        {
            return Query("SELECT CONCAT_WS('|', IFNULL(m.StatusFlag, ''), IFNULL(m.StatusResp, ''), IFNULL(m.SendFrom, ''), IFNULL(m.SendTo, ''), IFNULL(m.Bcc, '')) " +
                         "FROM MessageLog m JOIN MessageLogDetail d ON d.MessLogDetailID = m.MessLogDetailID " +
                         "WHERE d.MessageText LIKE CONCAT(@value, '%') ORDER BY m.LogID DESC LIMIT 1", messageText);
        }

        /// <summary>StatusFlag|StatusResp|MessageText of a log entry.</summary>
        internal static string Row(int logID)
        {
            return Query("SELECT CONCAT_WS('|', m.StatusFlag, m.StatusResp, d.MessageText) FROM MessageLog m " +
                         "LEFT JOIN MessageLogDetail d ON d.MessLogDetailID = m.MessLogDetailID WHERE m.LogID = @value", logID);
        }

        /// <summary>Sets a setting of user 1 in mode 4 until the result is disposed.</summary>
        internal static IDisposable Setting(int settMastID, string value)
        {
            string old = Query("SELECT SettValue FROM UserSettings WHERE UserID = 1 AND AppModeID = 4 AND IFAID = 0 AND SettMastID = " + settMastID);
            Query("UPDATE UserSettings SET SettValue = @value WHERE UserID = 1 AND AppModeID = 4 AND IFAID = 0 AND SettMastID = " + settMastID, value);
            return new Restore(() => Query("UPDATE UserSettings SET SettValue = @value WHERE UserID = 1 AND AppModeID = 4 AND IFAID = 0 AND SettMastID = " + settMastID, old));
        }

        /// <summary>The mail in the SMTP server's mailbox that holds the text, or null.</summary>
        internal static string Mail(string text)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, ".run")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Directory.GetFiles(Path.Combine(dir, ".run", "mailbox", "new"))
                .Select(File.ReadAllText).FirstOrDefault(mail => mail.Contains(text));
        }

        internal static string Query(string sql, object value = null)
        {
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3307;Database=WMMessaging;User ID=wmapp;Password=wmapp-pass;SslMode=None"))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@value", value);
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        private class Restore : IDisposable
        {
            private readonly Action action;
            internal Restore(Action action) => this.action = action;
            public void Dispose() => action();
        }
    }
}
