/*
 * Sends one email by posting a URL-encoded form to the HTTP mail API whose address comes from the
 * MailAPIURL app setting. It returns the HTTP status description and the raw response body.
 * SendMail encodes each text field of EMailMessageInputInfo and adds reply-to, Bcc and Cc only
 * when they are non-empty. Each attachment file is inlined as base64 content. The request body is
 * written and closed before the response is read, and the finally block closes the reader, stream
 * and response before any exception is rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using Bralerio.AppServices.Messaging.Info;
using System.Net.Mail;

namespace Bralerio.AppServices.Messaging.Common
{
    public class NetCoreMailLib
    {
        public NetCoreMailLib()
        {
        }
        public EmailSendResultInfo SendMail(EMailMessageInputInfo messageInputInfo)
        {
            WebRequest httpWReq = null;
            Stream dataStream = null;
            WebResponse httpWRes = null;
            StreamReader objReader = null;

            EmailSendResultInfo outputInfo = null;

            try
            {
                httpWReq = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["MailAPIURL"]);
                httpWReq.Method = "POST";

                // The body is encoded here but appended only after the optional replytoid field.
                string content = HttpUtility.UrlEncode(messageInputInfo.EMailBody);

                string postData = "api_key=YOUR_API_KEY";
                postData = postData + "&subject=" + HttpUtility.UrlEncode(messageInputInfo.EMailSubject);
                postData = postData + "&fromname=" + HttpUtility.UrlEncode(messageInputInfo.FromName);
                postData = postData + "&from=" + HttpUtility.UrlEncode(messageInputInfo.FromEmailID);
                postData = postData + "&recipients=" + HttpUtility.UrlEncode(messageInputInfo.RecepientEmailIDs);
                // Null and empty are treated alike, so the field is omitted rather than sent
                // blank.
                if (messageInputInfo.ReplyToID != null && messageInputInfo.ReplyToID != "")
                    postData = postData + "&replytoid=" + HttpUtility.UrlEncode(messageInputInfo.ReplyToID);

                postData = postData + "&content=" + content;

                if (messageInputInfo.Bcc != null && messageInputInfo.Bcc != "")
                    postData = postData + "&bcc=" + HttpUtility.UrlEncode(messageInputInfo.Bcc);

                if (messageInputInfo.Cc != null && messageInputInfo.Cc != "")
                    postData = postData + "&recipients_cc=" + HttpUtility.UrlEncode(messageInputInfo.Cc.Replace(',', '|'));

                #region Attachment
                if (messageInputInfo.MailAttachment != null && messageInputInfo.MailAttachment.Length > 0)
                {
                    postData += "&encoding_type=base64";
                    foreach (var attachmentPath in messageInputInfo.MailAttachment)
                    {
                        // Null paths are skipped; a missing file makes File.ReadAllBytes throw
                        // before any request body is written.
                        if (attachmentPath != null)
                        {
                            var mData = File.ReadAllBytes(attachmentPath);
                            var encodedContent = Convert.ToBase64String(mData);
                            var fileName = Path.GetFileName(attachmentPath);
                            // The base64 text is URL-encoded again because its '+', '/' and '='
                            // characters are form syntax; each file becomes its own files[<name>]
                            // field.
                            postData = postData + "&files[" + HttpUtility.UrlEncode(fileName) + "]=" + HttpUtility.UrlEncode(encodedContent);
                        }
                    }
                }
                #endregion
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);

                httpWReq.ContentType = "application/x-www-form-urlencoded";
                // ContentLength has to be set before GetRequestStream opens the body.
                httpWReq.ContentLength = data.Length;

                dataStream = httpWReq.GetRequestStream();
                dataStream.Write(data, 0, data.Length);
                // Closing completes the request body before GetResponse; the variable is then
                // reused for the response stream, so finally closes that one.
                dataStream.Close();

                // A non-success HTTP status makes GetResponse throw a WebException, so that
                // outcome reaches the caller as an exception, not as a result.
                httpWRes = httpWReq.GetResponse();

                outputInfo = new EmailSendResultInfo();
                outputInfo.StatusDescription = ((HttpWebResponse)httpWRes).StatusDescription;

                dataStream = httpWRes.GetResponseStream();
                objReader = new StreamReader(dataStream);
                string objResponse = objReader.ReadToEnd();
                outputInfo.ResponseFromServer = objResponse;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (objReader != null)
                    objReader.Close();
                if (dataStream != null)
                    dataStream.Close();
                if (httpWRes != null)
                    httpWRes.Close();
            }
            return outputInfo;
        }
    }
}
