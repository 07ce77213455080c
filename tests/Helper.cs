using System;
using System.Linq;
using MySqlConnector;

namespace Bralerio.AppServices.Messaging.Tests
{
    /// <summary>
    /// Sets up the thread as the service's start does, and reads the database the tests write to.
    /// </summary>
    internal static class Helper
    {
        internal static void Start()
        {
            WMWinServiceStart.SetUpContext(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>StatusFlag|StatusResp|MessageText of a log entry.</summary>
        internal static string Row(int logID)
        {
            return Query("SELECT CONCAT_WS('|', m.StatusFlag, m.StatusResp, d.MessageText) FROM MessageLog m " +
                         "LEFT JOIN MessageLogDetail d ON d.MessLogDetailID = m.MessLogDetailID WHERE m.LogID = @id", logID);
        }

        internal static string Query(string sql, object id = null)
        {
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3307;Database=WMMessaging;User ID=wmapp;Password=wmapp-pass;SslMode=None"))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@id", id);
                return Convert.ToString(command.ExecuteScalar());
            }
        }
    }
}
