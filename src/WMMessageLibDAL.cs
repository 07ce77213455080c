/*
 * Sends email, SMS and push notifications for lists of WMMessageInfo and records each send in the
 * message log through WMMessageLogDAL. Each send method follows the same order: build a
 * WMMessageLogInfo, save it as pending to get a LogID, hand the message to its channel object
 * (Mail, SMSLib or Notification), then update that log row with the final flag and the channel's
 * response when the LogID is non-zero. One channel object and one log DAL serve every message in a
 * list, so channel settings from one message can carry into the next. SaveMessageLog only writes
 * pending rows, and SendSMS uses GetShortURL to shorten links.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Script.Serialization;
using Google.Apis.Services;
using Google.Apis.Urlshortener.v1;
using Google.Apis.Urlshortener.v1.Data;

namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Implements Message Component related stuff
    /// </summary>
    public class WMMessageLibDAL : IWMMessageLib
    {

        private string _StatusResponse;
        /// <summary>
        /// Set only by SendSMS, to the log DAL's status after each updated row; SendMail and
        /// SendNotification leave it unchanged.
        /// </summary>
        public string StatusResponse
        {
            get { return _StatusResponse; }
            set { _StatusResponse = value; }
        }

        /// <summary>
        /// Sends the given mail messages and logs each of them
        /// </summary>
        /// <param name="wmMessageInfoList">messages containing MembID, To, Subject etc</param>
        public bool SendMail(List<WMMessageInfo> wmMessageInfoList)
        {
            // Holds only the outcome of the last message processed; it stays false for a null or
            // empty list.
            bool isOperationSucessfull = false;
            Mail objMail = null;

            WMMessageLogDAL objWMMessageLogDAL = null;
            WMMessageLogInfo objWMMessageLogInfo = null;
            string CCEmails = "";


            try
            {
                if (wmMessageInfoList != null)
                {
                    if (wmMessageInfoList.Count > 0)
                    {
                        // DBInUse and DbKey on this shared Mail object are assigned only when a
                        // message supplies a non-empty value, so a later message without them
                        // reuses the previous message's database.
                        objMail = new Mail();
                        objWMMessageLogDAL = new WMMessageLogDAL();
                        foreach (WMMessageInfo wmMessageInfo in wmMessageInfoList)
                        {
                            #region Demo check
                            try
                            {
                                // In a demo session the recipient is redirected to the session's
                                // UserEmail unless To contains one of the three listed domain
                                // fragments, and Bcc and Cc are cleared; the caller's
                                // WMMessageInfo object is changed in place. Any exception here,
                                // such as when HttpContext.Current is null outside a web request,
                                // is swallowed and the message goes out unchanged.
                                if (HttpContext.Current.Session["IsDemo"] != null && Convert.ToBoolean(HttpContext.Current.Session["IsDemo"]))
                                {
                                    if (!wmMessageInfo.To.ToLower().Contains("vendor-mail.example") && !wmMessageInfo.To.ToLower().Contains("vendor-web.example") && !wmMessageInfo.To.ToLower().Contains("vendor-local.example"))
                                    {
                                        wmMessageInfo.To = Convert.ToString(HttpContext.Current.Session["UserEmail"]);
                                    }
                                    wmMessageInfo.Bcc = wmMessageInfo.Cc = "";
                                }
                            }
                            catch { }
                            #endregion

                            objWMMessageLogInfo = new WMMessageLogInfo();
                            objWMMessageLogInfo.MembID = wmMessageInfo.MembID;
                            objWMMessageLogInfo.GrouID = wmMessageInfo.GrouID;
                            objWMMessageLogInfo.Message = wmMessageInfo.Message;
                            objWMMessageLogInfo.Subject = wmMessageInfo.Subject;

                            objWMMessageLogInfo.From = wmMessageInfo.From;
                            objWMMessageLogInfo.To = wmMessageInfo.To;

                            objWMMessageLogInfo.Type = "M";
                            objWMMessageLogInfo.StatusFlag = "P";
                            objWMMessageLogInfo.Bcc = wmMessageInfo.Bcc;

                            CCEmails = "";
                            if (wmMessageInfo.Cc != null)
                                CCEmails = wmMessageInfo.Cc.Trim(',');

                            objWMMessageLogInfo.Cc = CCEmails;

                            objWMMessageLogInfo.MessageSource = wmMessageInfo.MessageSource;
                            objMail.MessageSource = wmMessageInfo.MessageSource;

                            objWMMessageLogInfo.KeyID = wmMessageInfo.KeyID;
                            objWMMessageLogInfo.ReplyToID = wmMessageInfo.ReplyToID;

                            if (wmMessageInfo.DbInUse != null && wmMessageInfo.DbInUse != "")
                            {
                                objMail.DBInUse = wmMessageInfo.DbInUse;
                                objWMMessageLogInfo.DbInUse = wmMessageInfo.DbInUse;
                            }
                            if (wmMessageInfo.dbKey != null && wmMessageInfo.dbKey != "")
                            {
                                objMail.DbKey = wmMessageInfo.dbKey;
                                objWMMessageLogInfo.dbKey = wmMessageInfo.dbKey;
                            }

                            objMail.EmailServerType = objWMMessageLogInfo.EmailServerType = wmMessageInfo.EmailServerType;

                            //For logo parameter 
                            objMail.ShowLogo = wmMessageInfo.ShowLogo;


                            // The row is saved as pending before sending, so the attempt is on
                            // record even if SendMailMessage throws. SaveLog returns 0 and writes
                            // nothing when the message text is blank, which skips the update
                            // below. The balance status SaveLog sets is not consulted for email.
                            objWMMessageLogInfo.LogID = objWMMessageLogDAL.SaveLog(objWMMessageLogInfo);
                            objMail.IFAEmailID = wmMessageInfo.IFAEmailID;

                            // From, To and Bcc are read from the log row, which holds the values
                            // left after the demo check.
                            objMail.SendMailMessage(objWMMessageLogInfo.From, objWMMessageLogInfo.To, objWMMessageLogInfo.Bcc,
                                CCEmails, wmMessageInfo.Subject, wmMessageInfo.Message, wmMessageInfo.mailAttachment, objWMMessageLogInfo.ReplyToID);
                            // Any occurrence of the text ERROR in the mail object's response
                            // counts as failure; anything else counts as success.
                            isOperationSucessfull = !objMail.MailResponse.Contains("ERROR");


                            if (objWMMessageLogInfo.LogID != 0)
                            {
                                // The log then keeps the sender address, sender name and Bcc list
                                // the mail object reports, in place of the requested ones.
                                objWMMessageLogInfo.From = objMail.FromMailAddress;
                                objWMMessageLogInfo.EmailSenderName = objMail.EmailSenderName;
                                objWMMessageLogInfo.StatusFlag = "S";
                                objWMMessageLogInfo.StatusResp = objMail.MailResponse;
                                // A failed email keeps flag P instead of being marked F, so it
                                // stays pending in the log.
                                if (objMail.MailResponse.Contains("ERROR"))
                                    objWMMessageLogInfo.StatusFlag = "P";

                                objWMMessageLogInfo.Bcc = objMail.BCCEmailIDs;

                                objWMMessageLogDAL.UpdateLog(objWMMessageLogInfo);
                                // Cleared so the next message's ERROR check does not read this
                                // message's response.
                                objMail.MailResponse = "";
                            }
                        }
                    }
                }
            }
            catch
            {
                // Messages earlier in the list have already been sent and logged when an exception
                // escapes; the caller gets the exception, not a false result.
                isOperationSucessfull = false;
                throw;
            }
            finally
            {
                objMail = null;
            }

            return isOperationSucessfull;
        }


        public bool SendSMS(List<WMMessageInfo> wmMessageInfoList)
        {
            // Returned as left by the last recipient processed; false for a null or empty list.
            bool isOperationSucessfull = false;
            SMSLib objSMSLib = null;
            string MobiNoList = string.Empty;
            WMMessageLogDAL objWMMessageLogDAL = null;
            WMMessageLogInfo objWMMessageLogInfo = null;

            try
            {
                if (wmMessageInfoList != null)
                {
                    if (wmMessageInfoList.Count > 0)
                    {
                        objSMSLib = new SMSLib();
                        objWMMessageLogDAL = new WMMessageLogDAL();

                        foreach (WMMessageInfo wmMessageInfo in wmMessageInfoList)
                        {
                            // Reset per message, so a success on an earlier message does not carry
                            // into this message's log flags.
                            isOperationSucessfull = false;

                            try
                            {
                                // In a demo session every number is replaced by the session's
                                // UserMobiNo; as with email, any exception here is swallowed and
                                // the original numbers are used.
                                if (HttpContext.Current.Session["IsDemo"] != null && Convert.ToBoolean(HttpContext.Current.Session["IsDemo"]))
                                {
                                    wmMessageInfo.MobiNo = Convert.ToString(HttpContext.Current.Session["UserMobiNo"]);
                                }
                            }
                            catch { }

                            // Each comma-separated number gets its own log row and its own send:
                            // "111,222" gives two iterations. Parts are not trimmed, and a null
                            // MobiNo throws here and ends the whole call.
                            string[] multiplemobno = wmMessageInfo.MobiNo.Split(',');
                            foreach (string mobno in multiplemobno)
                            {
                                objWMMessageLogInfo = new WMMessageLogInfo();

                                // As with email, the shared SMSLib keeps DbInUse and DBKey from an
                                // earlier message when this one leaves them empty.
                                if (wmMessageInfo.DbInUse != null && wmMessageInfo.DbInUse != "")
                                {
                                    objWMMessageLogInfo.DbInUse = wmMessageInfo.DbInUse;
                                    objSMSLib.DbInUse = wmMessageInfo.DbInUse;
                                }
                                if (wmMessageInfo.dbKey != null && wmMessageInfo.dbKey != "")
                                {
                                    objWMMessageLogInfo.dbKey = wmMessageInfo.dbKey;
                                    objSMSLib.DBKey = wmMessageInfo.dbKey;
                                }

                                objWMMessageLogInfo.MembID = wmMessageInfo.MembID;
                                objWMMessageLogInfo.GrouID = wmMessageInfo.GrouID;

                                // Every <url> in the text is replaced by the shortened longURL,
                                // and the result is written back into wmMessageInfo.Message, so
                                // later recipients already get the replaced text.
                                if (wmMessageInfo.useURLShortner)
                                    wmMessageInfo.Message = wmMessageInfo.Message.Replace("<url>", GetShortURL(wmMessageInfo.longURL));

                                objWMMessageLogInfo.Message = wmMessageInfo.Message;
                                objWMMessageLogInfo.Subject = wmMessageInfo.Subject;

                                // The log's sender is the sender ID SMSLib reports, not
                                // wmMessageInfo.From.
                                objWMMessageLogInfo.From = objSMSLib.GetSenderID();

                                // The brand suffix goes only into the logged text: "Hello" with
                                // brand name B is logged as "Hello - B", while the SMS itself is
                                // sent with wmMessageInfo.Message.
                                if (objSMSLib.SMSbrandname != "")
                                    objWMMessageLogInfo.Message = objWMMessageLogInfo.Message + " - " + objSMSLib.SMSbrandname;

                                objWMMessageLogInfo.To = mobno;

                                objWMMessageLogInfo.Type = "S";
                                objWMMessageLogInfo.StatusFlag = "P";
                                objWMMessageLogInfo.MessageSource = wmMessageInfo.MessageSource;
                                objWMMessageLogInfo.KeyID = wmMessageInfo.KeyID;

                                // SaveLog sets the DAL's StatusResponse to SUCCESS or to a
                                // balance-exhausted message, and the SMS is sent only on SUCCESS;
                                // otherwise that message is copied into SMSLib's StatusResponse so
                                // it reaches the log's StatusResp. When the text is blank, SaveLog
                                // writes nothing and the previous status, initially SUCCESS, stays
                                // in place.
                                objWMMessageLogInfo.LogID = objWMMessageLogDAL.SaveLog(objWMMessageLogInfo);
                                if (objWMMessageLogDAL.StatusResponse == "SUCCESS")
                                    isOperationSucessfull = objSMSLib.SendSMS(mobno, wmMessageInfo.Message);
                                else
                                    objSMSLib.StatusResponse = objWMMessageLogDAL.StatusResponse;

                                // SMS rows reuse email columns: the sender name repeats the sender
                                // ID, and Subject holds SMSLib's SMSURLReqResponse text.
                                objWMMessageLogInfo.EmailSenderName = objWMMessageLogInfo.From;
                                objWMMessageLogInfo.Subject = objSMSLib.SMSURLReqResponse;

                                if (objWMMessageLogInfo.LogID != 0)
                                {
                                    if (isOperationSucessfull)
                                    {
                                        objWMMessageLogInfo.StatusFlag = "S";
                                    }
                                    else
                                    {
                                        objWMMessageLogInfo.StatusFlag = "F";
                                    }
                                    objWMMessageLogInfo.StatusResp = objSMSLib.StatusResponse;
                                    // Unlike email, a failed or skipped SMS is flagged F, and the
                                    // DAL status is exposed to callers after each updated row.
                                    StatusResponse = objWMMessageLogDAL.StatusResponse;
                                    objWMMessageLogDAL.UpdateLog(objWMMessageLogInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                isOperationSucessfull = false;
                throw;
            }
            finally
            {
                objSMSLib = null;
            }

            return isOperationSucessfull;
        }


        public bool SendNotification(List<WMMessageInfo> wmMessageInfoList)
        {
            // Not reset per message: a successful To send sets it true, and an iOS push result
            // overwrites it with whether Result is S. The return is therefore the latest of these
            // outcomes across the list, and it stays false for an empty list or when no target
            // succeeds.
            bool isOperationSucessfull = false;
            Notification objNotification = null;
            WMMessageLogDAL objWMMessageLogDAL = null;
            WMMessageLogInfo objWMMessageLogInfo = null;
            string notificationQueueID = string.Empty;
            try
            {
                if (wmMessageInfoList != null)
                {
                    if (wmMessageInfoList.Count > 0)
                    {
                        objNotification = new Notification();
                        objWMMessageLogDAL = new WMMessageLogDAL();

                        foreach (WMMessageInfo wmMessageInfo in wmMessageInfoList)
                        {
                            notificationQueueID = string.Empty;
                            objWMMessageLogInfo = new WMMessageLogInfo();

                            objWMMessageLogInfo.MembID = wmMessageInfo.MembID;
                            objWMMessageLogInfo.GrouID = wmMessageInfo.GrouID;

                            objWMMessageLogInfo.Message = wmMessageInfo.Message;
                            objWMMessageLogInfo.Subject = wmMessageInfo.Subject;
                            objWMMessageLogInfo.To = wmMessageInfo.To;
                            objWMMessageLogInfo.ToIOS = wmMessageInfo.ToIOS;
                            objWMMessageLogInfo.UserID = wmMessageInfo.UserID;
                            objWMMessageLogInfo.Type = "N";
                            objWMMessageLogInfo.StatusFlag = "P";
                            objWMMessageLogInfo.MessageSource = wmMessageInfo.MessageSource;
                            objWMMessageLogInfo.KeyID = wmMessageInfo.KeyID;

                            // Only null is checked here, so an empty DbInUse reaches SaveLog,
                            // which then asks for a named database instead of the default.
                            if (wmMessageInfo.DbInUse != null)
                                objWMMessageLogInfo.DbInUse = wmMessageInfo.DbInUse;

                            if (wmMessageInfo.dbKey != null)
                                objWMMessageLogInfo.dbKey = wmMessageInfo.dbKey;

                            objWMMessageLogInfo.KeyID_Noti = wmMessageInfo.KeyID_Noti;
                            objWMMessageLogInfo.TeamID = wmMessageInfo.TeamID;
                            objWMMessageLogInfo.BundleID = wmMessageInfo.BundleID;

                            // Saved as pending, then defaulted to F so that a message with no
                            // target, or whose sends fail, is logged as failed. SaveLog's balance
                            // status is not consulted here.
                            objWMMessageLogInfo.LogID = objWMMessageLogDAL.SaveLog(objWMMessageLogInfo);

                            objWMMessageLogInfo.StatusFlag = "F";

                            // The To target is sent through SendMessage with the message's
                            // ServerKey and SenderID; a non-blank returned queue ID is the only
                            // success signal.
                            if (objWMMessageLogInfo.To != null && objWMMessageLogInfo.To != "")
                            {
                                notificationQueueID = objNotification.SendMessage(objWMMessageLogInfo.To, objWMMessageLogInfo.Message, wmMessageInfo.ServerKey, wmMessageInfo.SenderID);
                                if (!string.IsNullOrWhiteSpace(notificationQueueID))
                                {
                                    objWMMessageLogInfo.StatusFlag = "S";
                                    isOperationSucessfull = true;
                                }
                            }
                            // When both targets are set, the push result's Result string replaces
                            // the flag from the To send, whatever it was; a null result leaves the
                            // earlier flag and return value untouched.
                            if (objWMMessageLogInfo.ToIOS != null && objWMMessageLogInfo.ToIOS != "")
                            {
                                var pushResult = objNotification.pushMessage(objWMMessageLogInfo.ToIOS, objWMMessageLogInfo.Message, wmMessageInfo.IFAId,
                                    wmMessageInfo.KeyID_Noti, wmMessageInfo.TeamID, wmMessageInfo.BundleID, wmMessageInfo.WMPRO);
                                if (pushResult != null)
                                {
                                    objWMMessageLogInfo.StatusFlag = pushResult.Result;
                                    isOperationSucessfull = pushResult.Result == "S";
                                }
                            }

                            if (objWMMessageLogInfo.LogID != 0)
                            {
                                // StatusResp holds the queue ID, or the notification object's
                                // IOSResponse whenever ToIOS is set.
                                objWMMessageLogInfo.StatusResp = notificationQueueID;
                                if (objWMMessageLogInfo.ToIOS != null && objWMMessageLogInfo.ToIOS != "")
                                {
                                    objWMMessageLogInfo.StatusResp = objNotification.IOSResponse;
                                }
                                objWMMessageLogDAL.UpdateLog(objWMMessageLogInfo);
                            }
                        }
                    }
                }
            }
            catch
            {
                isOperationSucessfull = false;
                throw;
            }
            finally
            {
                objNotification = null;
            }

            return isOperationSucessfull;
        }




        /// <summary>
        /// Writes one pending log row per message without sending anything; Cc, Bcc,
        /// EmailServerType and ReplyToID are not logged.
        /// </summary>
        public bool SaveMessageLog(List<WMMessageInfo> wmMessageInfoList)
        {

            bool isOperationSucessfull = false;
            WMMessageLogDAL objWMMessageLogDAL = null;
            WMMessageLogInfo objWMMessageLogInfo = null;

            try
            {
                if (wmMessageInfoList != null)
                {
                    if (wmMessageInfoList.Count > 0)
                    {
                        objWMMessageLogDAL = new WMMessageLogDAL();
                        foreach (WMMessageInfo wmMessageInfo in wmMessageInfoList)
                        {
                            objWMMessageLogInfo = new WMMessageLogInfo();

                            objWMMessageLogInfo.MembID = wmMessageInfo.MembID;
                            objWMMessageLogInfo.GrouID = wmMessageInfo.GrouID;
                            objWMMessageLogInfo.Message = wmMessageInfo.Message;
                            objWMMessageLogInfo.Subject = wmMessageInfo.Subject;
                            objWMMessageLogInfo.From = wmMessageInfo.From;
                            objWMMessageLogInfo.MessageSource = wmMessageInfo.MessageSource;
                            objWMMessageLogInfo.KeyID = wmMessageInfo.KeyID;
                            // For type S the whole MobiNo string is stored as one row, whereas
                            // SendSMS writes one row per comma-separated number; any other type
                            // uses To and ToIOS.
                            if (wmMessageInfo.MessageType == "S")
                            {
                                objWMMessageLogInfo.To = wmMessageInfo.MobiNo;
                            }
                            else
                            {
                                objWMMessageLogInfo.To = wmMessageInfo.To;
                                objWMMessageLogInfo.ToIOS = wmMessageInfo.ToIOS;
                            }


                            objWMMessageLogInfo.Type = wmMessageInfo.MessageType;
                            objWMMessageLogInfo.StatusFlag = "P";

                            if (wmMessageInfo.DbInUse != null)
                                objWMMessageLogInfo.DbInUse = wmMessageInfo.DbInUse;

                            if (wmMessageInfo.dbKey != null)
                                objWMMessageLogInfo.dbKey = wmMessageInfo.dbKey;

                            // The returned LogID is discarded, and a message with blank text is
                            // silently not logged.
                            objWMMessageLogDAL.SaveLog(objWMMessageLogInfo);
                        }
                    }
                }
                // Set after the checks, so a null or empty list also returns true.
                isOperationSucessfull = true;
            }
            catch
            {
                isOperationSucessfull = false;
                throw;
            }
            finally
            {
            }

            return isOperationSucessfull;


        }

        /// <summary>
        /// Builds a Google URL Shortener v1 client with the API key from the URLShortnerAPIKey app
        /// setting, inserts the long URL and returns the Id of the created entry, which is the
        /// short link. A new client is created on every call, and any failure propagates to SendSMS
        /// and ends that call.
        /// </summary>
        private string GetShortURL(string longURL)
        {
            string shortURL = string.Empty;
            UrlshortenerService urlshortenerService = null;
            try
            {
                if (urlshortenerService == null)
                {
                    var init = new BaseClientService.Initializer();
                    init.ApiKey = ConfigurationManager.AppSettings["URLShortnerAPIKey"];
                    urlshortenerService = new UrlshortenerService(init);
                    Google.Apis.Urlshortener.v1.Data.Url url = new Url();
                    url.LongUrl = longURL;
                    shortURL = urlshortenerService.Url.Insert(url).Execute().Id;
                }
            }
            catch
            {
                throw;
            }

            return shortURL;
        }
    }
}
