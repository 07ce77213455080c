/*
 * Holds what the mail API returned for one send: the HTTP status description and the response body
 * read as text.
 */
namespace Bralerio.AppServices.Messaging.Info
{
    public class EmailSendResultInfo
    {
        public string StatusDescription { get; set; }
        public string ResponseFromServer { get; set; }

        public EmailSendResultInfo()
        {
        }

        public EmailSendResultInfo(string statusDescription, string responseFromServer)
        {
            this.StatusDescription = statusDescription;
            this.ResponseFromServer = responseFromServer;
        }
    }
}
