/*
 * Runs one pass over the pending message log: SMS first, then e-mail, then push notifications.
 * Each pass asks WMMessageLogDAL for entries of one type ("S", "M" or "N") and sends them one at a
 * time with SMSLib, Mail or Notification. It then sets StatusFlag, From and StatusResp on each
 * entry and writes the entry back with UpdateLog. A failure on one entry is stored in its
 * StatusResp and the loop moves on. The SMS and e-mail passes swallow errors raised outside the
 * loop, while the notification pass rethrows them to the caller of ProcessMessageLog.
 */
using System;
using System.Timers;
using System.Collections.Generic;

namespace Bralerio.AppServices.Messaging
{
    public class WMWinService
    {

        # region Public Methods
        /// <summary>
        /// Because SendNotification runs last and is the only pass that rethrows, its failure
        /// cannot stop the SMS and e-mail passes.
        /// </summary>
        public void ProcessMessageLog()
        {
            this.SendSMS();
            this.SendMail();
            this.SendNotification();
        }
        #endregion

        #region Private Methods
        private void SendSMS()
        {
            string tSenderId = "";
            Boolean bRetValue = false;
            SMSLib smsLib = null;
            WMMessageLogDAL messageLog = null;
            List<WMMessageLogInfo> messageLogInfoList = null;

            try
            {
                messageLog = new WMMessageLogDAL();
                messageLogInfoList = messageLog.GetMessageLog("S");// S-SMS
                if (messageLogInfoList != null)
                {
                    if (messageLogInfoList.Count > 0)
                    {
                        smsLib = new SMSLib();
                        // Looked up once per batch and written into From of each entry that is
                        // sent without an exception.
                        tSenderId = smsLib.GetSenderID();

                        foreach (WMMessageLogInfo messageLogInfo in messageLogInfoList)
                        {
                            try
                            {
                                bRetValue = smsLib.SendSMS(messageLogInfo.To, messageLogInfo.Message);
                                if (bRetValue == true)
                                {
                                    messageLogInfo.StatusFlag = "S";
                                }
                                else
                                {
                                    messageLogInfo.StatusFlag = "F";
                                }
                                messageLogInfo.From = tSenderId;
                                messageLogInfo.StatusResp = smsLib.StatusResponse;
                            }
                            catch (Exception e)
                            {
                                // On an exception StatusFlag and From are not set here, so the
                                // entry keeps the values GetMessageLog returned.
                                messageLogInfo.StatusResp = e.Message + " " + e.InnerException;
                            }
                            // Each entry is written back right after its send, so entries already
                            // processed keep their results if a later step fails the whole pass.
                            messageLog.UpdateLog(messageLogInfo);
                        }
                    }
                }
            }

            catch
            {
                bRetValue = false;
            }

            finally
            {
                smsLib = null;
            }
        }
        public void SendMail()
        {
            Mail mail = null;
            WMMessageLogDAL messageLog = null;
            List<WMMessageLogInfo> messageLogInfoList = null;
            try
            {
                messageLog = new WMMessageLogDAL();
                messageLogInfoList = messageLog.GetMessageLog("M"); // M-Email
                if (messageLogInfoList != null)
                {
                    if (messageLogInfoList.Count > 0)
                    {
                        mail = new Mail();
                        foreach (WMMessageLogInfo messageLogInfo in messageLogInfoList)
                        {
                            try
                            {
                                // After sending, From is replaced with the address Mail reports and
                                // StatusResp holds Mail's response; an entry whose response holds
                                // ERROR stays pending ("P").
                                mail.SendMailMessage(messageLogInfo.From, messageLogInfo.To, "", "", messageLogInfo.Subject, messageLogInfo.Message, null, messageLogInfo.ReplyToID);
                                messageLogInfo.From = mail.FromMailAddress;
                                messageLogInfo.StatusFlag = "S";
                                messageLogInfo.StatusResp = mail.MailResponse;
                                if (mail.MailResponse.Contains("ERROR"))
                                    messageLogInfo.StatusFlag = "P";
                                mail.MailResponse = "";
                            }
                            catch (Exception e)
                            {
                                messageLogInfo.StatusResp = e.Message + " " + e.InnerException;
                            }
                            messageLog.UpdateLog(messageLogInfo);
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                mail = null;
            }

        }

        public void SendNotification()
        {
            string strResult = string.Empty;
            Notification noti = null;
            WMMessageLogDAL messageLog = null;
            List<WMMessageLogInfo> messageLogInfoList = null;

            try
            {
                messageLog = new WMMessageLogDAL();

                messageLogInfoList = messageLog.GetMessageLog("N");// N-Notification
                if (messageLogInfoList != null)
                {
                    if (messageLogInfoList.Count > 0)
                    {
                        noti = new Notification();
                        foreach (WMMessageLogInfo messageLogInfo in messageLogInfoList)
                        {
                            try
                            {
                                strResult = string.Empty;
                                // Starts as "F", so an entry with neither an iOS token nor an
                                // Android token is stored as failed.
                                messageLogInfo.StatusFlag = "F";
                                if (messageLogInfo.ToIOS != null && messageLogInfo.ToIOS != "")
                                {
                                    // pushMessage catches its own errors and returns "S" or "F".
                                    // IFAId 0 is passed, so its per-IFA key lookup checks
                                    // CertificateIOS\0.p8, and Result blocks until the APNs call
                                    // finishes.
                                    System.Threading.Tasks.Task<string> pushResult = noti.pushMessage(messageLogInfo.ToIOS, messageLogInfo.Message, 0, messageLogInfo.KeyID_Noti, messageLogInfo.TeamID, messageLogInfo.BundleID, messageLogInfo.WMPRO);
                                    if (pushResult != null)
                                    {
                                        messageLogInfo.StatusFlag = pushResult.Result;
                                    }
                                }
                                if (messageLogInfo.To != null && messageLogInfo.To != "")
                                {
                                    // An empty key and sender make SendMessage use its fixed
                                    // values. Any non-blank response body counts as success and
                                    // replaces an "F" from the iOS send, so an entry with both
                                    // tokens is stored as "S" whenever the Android send returns
                                    // text.
                                    strResult = noti.SendMessage(messageLogInfo.To, messageLogInfo.Message, "", "");
                                    if (!string.IsNullOrWhiteSpace(strResult))// will return if it not-empty and not null 
                                    {
                                        messageLogInfo.StatusFlag = "S";
                                    }
                                }
                                messageLogInfo.StatusResp = strResult;
                            }
                            catch (Exception e)
                            {
                                messageLogInfo.StatusResp = e.Message + " " + e.InnerException;
                            }
                            messageLog.UpdateLog(messageLogInfo);
                        }
                    }
                }


            }
            catch
            {
                throw;
            }

            finally
            {
                noti = null;

            }
        }

        #endregion


    }
}
