/*
 * Carries everything NetCoreMailLib.SendMail needs for one email: sender, recipients, subject,
 * body, optional Bcc, Cc and reply-to, and attachment file paths.
 */
namespace Bralerio.AppServices.Messaging.Info
{
    public class EMailMessageInputInfo
    {
        public string FromEmailID { get; set; }
        public string FromName { get; set; }
        /// <summary>
        /// Sent as the recipients form field exactly as given, with no separator change, unlike Cc.
        /// </summary>
        public string RecepientEmailIDs { get; set; }
        public string EMailSubject { get; set; }
        public string EMailBody { get; set; }
        public string Bcc { get; set; }
        public string Cc { get; set; }
        public string ReplyToID { get; set; }
        public string[] MailAttachment { get; set; }

        public EMailMessageInputInfo()
        {
        }
        /// <summary>
        /// cc comes last in the parameter list, after the attachment paths, not next to bcc.
        /// </summary>
        public EMailMessageInputInfo(string fromEmailID, string fromName, string recepientEmailIDs, string eMailSubject, string eMailBody, string bcc,string replyToID,string[] mailAttachment, string cc)
        {
            this.FromEmailID = fromEmailID;
            this.FromName = fromName;
            this.RecepientEmailIDs = recepientEmailIDs;
            this.EMailSubject = eMailSubject;
            this.EMailBody = eMailBody;
            this.Bcc = bcc;
            this.Cc = cc;
            this.ReplyToID = replyToID;
            this.MailAttachment = mailAttachment;
        }  
    }
}
