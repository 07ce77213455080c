/*
 * Defines the two data shapes of the messaging layer. WMMessageInfo is the request a caller fills
 * for email, SMS or notification sends. WMMessageLogInfo is the log row WMMessageLibDAL builds
 * from it, saves, updates with the send result and gets back from GetMessageLog.
 */
using System;
namespace Bralerio.AppServices.Messaging
{
    public class WMMessageInfo
    {
        public int GrouID { get; set; }

        public int MembID { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string ToIOS { get; set; }
        /// <summary>
        /// Comma-separated list; SendSMS sends and logs each part separately.
        /// </summary>
        public string MobiNo { get; set; }
        public string Message { get; set; }
        public string Subject { get; set; }

        /// <summary>
        /// Read only by SaveMessageLog, where S selects MobiNo as the recipient and the value is
        /// stored as the row type.
        /// </summary>
        public string MessageType { get; set; }

        public string DbInUse { get; set; }
        public bool ShowLogo { get; set; }
        /// <summary>
        /// Defaults to 0 and is copied unchanged into the mail object and the log row.
        /// </summary>
        private int emailServerType = 0;
        public int EmailServerType
        {
            get { return emailServerType; }
            set { emailServerType = value; }
        }

        public string MessageSource { get; set; }
        public int KeyID { get; set; }
        public string Bcc { get; set; }

        public string Cc { get; set; }

        public string ReplyToID { get; set; }

        public string[] mailAttachment { get; set; }

        public string IFAEmailID { get; set; }

        /// <summary>
        /// Used only when useURLShortner is true, to replace every &lt;url&gt; in Message with its
        /// shortened form.
        /// </summary>
        public string longURL { get; set; }
        public bool useURLShortner { get; set; }
        public string dbKey { get; set; }
        public string ServerKey { get; set; }
        public int IFAId { get; set; }
        public string SenderID { get; set; }
        public int UserID { get; set; }

        public int WMPRO { get; set; }
        public string KeyID_Noti { get; set; }
        public string TeamID { get; set; }
        public string BundleID { get; set; }

    }



    public class WMMessageLogInfo
    {
        /// <summary>
        /// 0 means SaveLog created no row, and the senders then skip UpdateLog.
        /// </summary>
        public int LogID { get; set; }
        public int GrouID { get; set; }
        public int MembID { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string To { get; set; }
        public string ToIOS { get; set; }
        public string From { get; set; }
        /// <summary>
        /// One-letter codes: M for email, S for SMS, N for notification, or the caller's
        /// MessageType in SaveMessageLog.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// P while pending, S when sent, F when failed; a failed email keeps P.
        /// </summary>
        public string StatusFlag { get; set; }
        public string StatusResp { get; set; }
        public string DbInUse { get; set; }

        public string MessageSource { get; set; }
        public int KeyID { get; set; }
        public bool DebitSOTS { get; set; }
        public string Bcc { get; set; }

        public string ReplyToID { get; set; }
        public string SMSURLReq { get; set; }
        private int emailServerType = 0;
        public int EmailServerType
        {
            get { return emailServerType; }
            set { emailServerType = value; }
        }

        public string Cc { get; set; }

        public string EmailSenderName { get; set; }
        public string dbKey { get; set; }

        public int UserID { get; set; }

        public int WMPRO { get; set; }
        public string KeyID_Noti { get; set; }
        public string TeamID { get; set; }
        public string BundleID { get; set; }
    }
}
