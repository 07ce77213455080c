/*
 * Builds and sends one email per SendMailMessage call over one of three routes chosen by
 * emailServerType: the SmtpClient set up in the application config (0), the NetCoreMailLib service
 * (1), or an SMTP account whose host, port, credentials and SSL flag come from the settings table
 * (2). The sender address, sender name, signature, copy-sender rule and SMTP account are looked up
 * through ConfigurationSettingsBridge, and each lookup opens a CreateDataConfig connection and
 * closes it in finally. Values set during one call, such as fromMailAddress, EmailSenderID and the
 * signature, stay on the instance and shape later sends. A text trace of each step goes to a
 * per-minute log file, and send errors on routes 0 and 2 go into MailResponse instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI.WebControls;
using Bralerio.AppServices.Messaging.Info;
using Bralerio.AppServices.Messaging.Common;
using Bralerio.AppServices.BridgeFactory.VMGold;
using Bralerio.AppServices.IBridge.VMGold;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Mail Class 
    /// </summary>
    internal class Mail
    {
        #region Variable declerations
        /// <summary>
        /// When true, SendMailMessage builds an HTML view with the signature and, if the image file
        /// exists, an inline logo.
        /// </summary>
        private bool showLogo = true;
        private string dBInUse = null;
        /// <summary>
        /// When dBInUse is set, dBInUse and dbKey pick the database for the settings lookups;
        /// GetSignature ignores them and always uses the default connection.
        /// </summary>
        private string dbKey = null;

        private string userName = "";
        private string password = "";

        /// <summary>
        /// Cached signature HTML: null until GetSignature first loads it, then reused for every
        /// later send on this instance.
        /// </summary>
        private StringBuilder signature = null;
        /// <summary>
        /// Set from the from argument or by GetFromMailAddress. Once it is non-empty, it wins over
        /// the from argument of later calls and is added as the Reply-To.
        /// </summary>
        private string fromMailAddress = "";

        private int emailServerType = 0;//0 : Local Webserver   1: MSServer

        private string emailSenderName = "";
        private string emailSenderID = "";
        /// <summary>
        /// The value "Scheduled Intimations" turns off the copy-sender BCC logic in
        /// SendMailMessage.
        /// </summary>
        private string messageSource = "";
        /// <summary>
        /// Set to the error text when route 0 or route 2 fails, and to the server response after
        /// route 1.
        /// </summary>
        private string mailResponse = "";
        /// <summary>
        /// Records the BCC recipients that SendMailMessage added, comma-joined when there are two.
        /// </summary>
        private string bccEmailIDs = "";

        /// <summary>
        /// Filled by GetGMAILDetails from settings 86 to 89 for route 2; the password is held in
        /// decrypted form.
        /// </summary>
        private string GMAILHost = "";
        private string GMAILPort = "";
        private string GMAILUserName = "";
        private string GMAILPassword = "";
        /// <summary>
        /// Route 2's SSL switch: true by default and overridden by setting 94 when that setting is
        /// present.
        /// </summary>
        private bool EnableSsl = true;
        #endregion

        #region Class Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        internal Mail()
        { }
        #endregion

        #region Properties

        /// <summary>
        /// Controls visibilty of Application logo that may be attached
        /// to the Mail.
        /// </summary>
        internal bool ShowLogo
        {
            get
            {
                return showLogo;
            }
            set
            {
                showLogo = value;
            }
        }
        /// <summary>
        /// Checks if a signature is present for the user.
        /// If true then appends it to bottom of notification/Fund mailing Mail body.
        /// </summary>
        internal StringBuilder Signature
        {
            get
            {
                return signature;
            }
            // Assigning a builder here, even an empty one, stops GetSignature from reading the
            // settings table.
            set
            {
                signature = value;
            }
        }

        /// <summary>
        /// Gets or Sets from NotificationMail Address
        /// </summary>
        internal string FromMailAddress
        {
            get
            {
                return fromMailAddress;
            }
            // A non-empty value here makes SendMailMessage skip both the from argument and
            // GetFromMailAddress.
            set
            {
                fromMailAddress = value;
            }
        }

        /// <summary>
        /// Gets or Sets DBInUse
        /// </summary>
        /// <value>DBInUse</value>
        internal string DBInUse
        {
            set { dBInUse = value; }
        }

        /// <summary>
        /// Gets or Sets DbKey
        /// </summary>
        /// <value>Db Key /Server Name</value>
        internal string DbKey
        {
            set { dbKey = value; }
        }

        /// <summary>
        /// Gets or Sets Email Server Type
        /// </summary>
        /// <value>Email Server Type</value>
        internal int EmailServerType
        {
            // The values 0, 1 and 2 pick the send route in SendMailMessage; any other value builds
            // the message but sends nothing.
            set { emailServerType = value; }
        }

        /// <summary>
        /// Gets or Sets EmailSender Name
        /// </summary>
        /// <value>Email Sender Name</value>
        internal string EmailSenderName
        {
            // When the name is empty, SendMailMessage uses the from address itself as the display
            // name.
            set { emailSenderName = value; }
            get { return emailSenderName; }
        }

        /// <summary>
        /// Gets or Sets Email Sender ID
        /// </summary>
        /// <value>Email Sender ID</value>
        internal string EmailSenderID
        {
            set { emailSenderID = value; }
            get { return emailSenderID; }
        }

        /// <summary>
        /// Gets or Sets Message Source
        /// </summary>
        /// <value>Message Source</value>
        internal string MessageSource
        {
            set { messageSource = value; }
            get { return messageSource; }
        }


        /// <summary>
        /// Gets or Sets IFAEmailID
        /// </summary>
        /// <value>Email Sender ID</value>
        internal string IFAEmailID { get; set; }

        /// <summary>
        /// Gets or Sets mailresponse from DCSMHMAILER
        /// </summary>
        /// <value>mailresponse</value>
        internal string MailResponse
        {
            set { mailResponse = value; }
            get { return mailResponse; }
        }


        /// <summary>
        /// Gets or Sets SwitchMailType
        /// </summary>
        /// <value>SwitchMailType</value>
        internal bool SwitchMailType { get; set; }

        /// <summary>
        /// Gets or Sets BCCEmailIDs
        /// </summary>
        /// <value>BCCEmailIDs</value>
        internal string BCCEmailIDs
        {
            set { bccEmailIDs = value; }
            get { return bccEmailIDs; }
        }
        #endregion





        #region MAIL Methods

        #region Mail Sending Method
        /// <summary>
        /// Sends Mail.
        /// </summary>
        internal void SendMailMessage(string from, string to, string bcc, string cc, string subject, string body, string[] mailAttachment, string replyToID, StringBuilder stext = null)
        {
            // The order of steps matters: the trace header is written first, then the HTML view,
            // sender, recipients and BCC are settled on mailMessage, and only then does
            // emailServerType pick the route. Routes 0 and 2 send mailMessage itself. Route 1
            // passes the local to, bcc, cc and replyToID values to NetCoreMailLib, so the BCC
            // entries added to mailMessage do not reach it.
            MailMessage mailMessage = new MailMessage();
            StringBuilder htmlBody = new StringBuilder();
            AlternateView htmlView = null;
            string filePath = "";
            LinkedResource mailLogo = null;
            string FromMail = "";
            string[] ccAddresses = null;
            bool ccBcc = true;
            string mailSenderAddress = "";

            // A caller can pass its own builder to collect the trace; otherwise a new builder is
            // used, and its text only reaches the log file.
            if (stext == null)
                stext = new StringBuilder();

            stext.AppendLine("****** Email Parameters ******");
            stext.AppendLine("--------------------------------------------------");
            stext.AppendLine("Mail From =   " + from);
            stext.AppendLine("Mail To =   " + to);
            stext.AppendLine("BCC =   " + bcc);
            stext.AppendLine("cc =   " + cc);
            stext.AppendLine("Subject =   " + subject);
            stext.AppendLine("Mail Body =   " + body);
            stext.AppendLine("emailServerType =   " + this.emailServerType.ToString());
            stext.AppendLine("ReplyToID =   " + replyToID);
            stext.AppendLine("--------------------------------------------------");
            if (emailServerType == 0)
            {
                mailMessage.Sender = mailMessage.From;
                mailSenderAddress = mailMessage.From?.Address;
            }
            // Only this branch creates htmlView; with ShowLogo false, the plain body is assigned
            // and no signature or logo is added.
            if (showLogo)
            {
                // When there is no current request, the try leaves filePath empty, so the logo
                // check then looks for the image relative to the working directory.
                try
                {
                    filePath = HttpContext.Current.Request.PhysicalApplicationPath + "\\Images\\";
                }
                catch { }
                mailMessage.IsBodyHtml = true;
                htmlBody.Append(body);
                //implements signature.

                GetSignature(htmlBody);

                // The logo is embedded as a linked resource whose ContentId matches the cid:
                // reference in the img tag, so it shows inline instead of as an attachment.
                if (File.Exists(filePath + "EmailLogo.jpg"))
                {
                    htmlBody.Append("<br>");

                    htmlBody.Append("<img alt='''' hspace=0 src='cid:uniqueId' align=baseline border=0 >");
                    htmlView = AlternateView.CreateAlternateViewFromString(htmlBody.ToString(), null, "text/html");
                    mailLogo = new LinkedResource(filePath + "EmailLogo.jpg", "image/jpeg");
                    mailLogo.ContentId = "uniqueId";
                    htmlView.LinkedResources.Add(mailLogo);
                }
                else
                {
                    htmlView = AlternateView.CreateAlternateViewFromString(htmlBody.ToString(), null, "text/html");
                }

            }
            mailMessage.IsBodyHtml = true;
            // A stored FromMailAddress wins. Otherwise a non-empty from argument is used and
            // stored for later calls, and failing that GetFromMailAddress reads the address from
            // settings. Example: with FromMailAddress empty and from "X", FromMail becomes "X",
            // and EmailSenderID and FromMailAddress are both set to "X".
            if (String.IsNullOrWhiteSpace(FromMailAddress))
            {
                if ((from == null) || (from == ""))
                {
                    FromMail = GetFromMailAddress();
                }
                else
                {
                    FromMail = from;
                    this.EmailSenderID = from;
                    FromMailAddress = from;
                }
            }
            else
            {
                FromMail = FromMailAddress;
            }
            // Falls back to FromMail when no sender address was taken from the message.
            if (string.IsNullOrEmpty(mailSenderAddress))
            {
                mailSenderAddress = FromMail;
            }
            // When FromMail is empty, no From is set on mailMessage; otherwise the display name is
            // EmailSenderName when set, else the address itself.
            if (FromMail != null && FromMail != "")
            {
                if (EmailSenderName != "")
                    mailMessage.From = new MailAddress(mailSenderAddress, EmailSenderName);
                else
                    mailMessage.From = new MailAddress(mailSenderAddress, FromMail);
            }

            // MailAddress throws on a null, empty or malformed to, so a bad recipient ends the
            // call here, before any route runs or the trace is written.
            mailMessage.To.Add(new MailAddress(to));

            if (bcc != null && bcc != string.Empty)
            {
                mailMessage.Bcc.Add(new MailAddress(bcc));
                BCCEmailIDs = bcc;
            }


            // Copy-sender rule, skipped for Scheduled Intimations: when setting 84 allows it,
            // FromMail is added as a BCC unless it contains noreply, equals the given bcc, or
            // (when there is no bcc) equals cc. Example: bcc "B" and FromMail "F" give Bcc B and
            // F, and BCCEmailIDs "B,F".
            if (messageSource != "Scheduled Intimations")
            {
                ccBcc = CheckBCCforManualEmails();
                if (ccBcc)
                {
                    if ((bcc != null && bcc != string.Empty))
                    {
                        if (bcc != FromMail)
                        {
                            if (!FromMail.Contains("noreply"))
                            {
                                mailMessage.Bcc.Add(new MailAddress(FromMail));
                                BCCEmailIDs = bcc + "," + FromMail;
                            }
                        }
                    }
                    else
                    {
                        if (!FromMail.Contains("noreply") && (FromMail != cc))
                        {
                            mailMessage.Bcc.Add(new MailAddress(FromMail));
                            BCCEmailIDs = FromMail;
                        }
                    }
                }
            }


            SmtpClient mSmtpClient;
            bool useWebMail;
            string host;

            // The cc list is comma separated, and Trim drops leading and trailing commas, so
            // ",A,B," yields A and B.
            if (cc != null && cc != string.Empty)
            {
                ccAddresses = cc.Trim(new char[] { ',' }).Split(',');
                foreach (string address in ccAddresses)
                    mailMessage.CC.Add(new MailAddress(address));
            }
            mailMessage.Subject = subject;
            mailMessage.Priority = MailPriority.Normal;
            if (htmlView == null)
                mailMessage.Body = body;
            else
                mailMessage.AlternateViews.Add(htmlView);

            // Attachment paths that are null or point to missing files are skipped instead of
            // failing the send.
            if (mailAttachment != null)
            {
                foreach (string filePathTMP in mailAttachment)
                {
                    if (filePathTMP != null)
                    {
                        if (File.Exists(filePathTMP))
                        {
                            mailMessage.Attachments.Add(new System.Net.Mail.Attachment(filePathTMP));
                        }
                    }
                }
            }
            stext.AppendLine("--------------------------- ");
            stext.AppendLine("Creating new STMPCLient ");
            //smtp host and port are taken from the configuration
            mSmtpClient = new SmtpClient();
            useWebMail = false;
            // Credentials and SSL also come from that configuration and are read back below only
            // for the trace.
            host = mSmtpClient.Host;
            stext.AppendLine("--------------------------- ");
            stext.AppendLine("mSmtpClient.Host = " + mSmtpClient.Host);
            stext.AppendLine("mSmtpClient.Port = " + mSmtpClient.Port.ToString());
            stext.AppendLine("--------------------------- ");
            stext.AppendLine("If mSmtpClient.Host == GMAIL ? " + mSmtpClient.Host);
            stext.AppendLine("--------------------------- ");
            stext.AppendLine("irrespective of Host - if port no is 465 then use webmail");
            stext.AppendLine("--------------------------- ");
            // System.Net.Mail.SmtpClient supports only STARTTLS, not the implicit TLS used on port
            // 465, so that port is routed to the CDO-based SendMail instead.
            if (mSmtpClient.Port == 465) { useWebMail = true; }


            //route all messages through the relay account
            if ((host.ToUpper().IndexOf("MAILRELAY") >= 0))
            {
                // On a relay host, every recipient list is emptied and only to is added back,
                // redirected to a fixed test mailbox unless it contains one of three listed host
                // names. The reassigned to also reaches route 1 and SendMail.
                mailMessage.To.Clear();
                mailMessage.Bcc.Clear();
                mailMessage.CC.Clear();
                if (to.ToLower().Contains("mailrelay.example") || to.ToLower().Contains("partnerhost.example") || to.ToLower().Contains("corp.example"))
                {

                }
                else
                {
                    to = "tester@corp.example";//only for testing, no direct mail to others
                }
                mailMessage.To.Add(new MailAddress(to));
            }

            //Added for Adding ReplyToMail
            if (fromMailAddress != "")
                mailMessage.ReplyToList.Add(fromMailAddress);


            stext.AppendLine("emailServerType =   " + this.emailServerType.ToString());
            stext.AppendLine("--------------------------- ");
            stext.AppendLine("useWebMail =   " + (useWebMail ? "TRUE" : "FALSE"));
            stext.AppendLine("--------------------------- ");
            // On route 0 the catch records the error and every inner exception level in the trace
            // instead of rethrowing, so the caller sees the failure only through MailResponse.
            if (emailServerType == 0)
            {
                try
                {
                    if (useWebMail)
                    {
                        stext.AppendLine("if useWebMail = TRUE ");
                        stext.AppendLine("calling SendMail with mSmtpClient, to, subject, body, mailAttachment ");
                        stext.AppendLine("--------------------------- ");
                        // SendMail builds its own message from to, subject, body and attachments
                        // only, so the cc, bcc, sender, reply-to and HTML view prepared above are
                        // not used on this path.
                        SendMail(mSmtpClient, to, subject, body, mailAttachment);
                    }
                    else
                    {
                        stext.AppendLine("if useWebMail = FALSE");
                        stext.AppendLine("calling mSmtpClient.Send mailMessage ");
                        stext.AppendLine("--------------------------- ");
                        stext.AppendLine("Mail From =   " + mailMessage.From?.ToString());

                        // The credential comes from the configured SmtpClient; only the user name
                        // goes into the trace, and the password is masked.
                        NetworkCredential nc = (NetworkCredential)mSmtpClient.Credentials.GetCredential(mSmtpClient.Host, mSmtpClient.Port, "Basic");
                        stext.AppendLine("U=" + nc.UserName + " pwd=****");
                        stext.AppendLine("SSL=" + (mSmtpClient.EnableSsl ? "Yes" : "No"));

                        mSmtpClient.Send(mailMessage);
                    }
                }
                catch (Exception ex)
                {
                    mailResponse = "ERROR : " + ex.Message + " " + ex.InnerException?.ToString();

                    stext.AppendLine("--------------------------- ");
                    int i = 1;
                    while (ex != null)
                    {
                        stext.AppendLine(" Level " + i.ToString());
                        stext.AppendLine("--------------------------- ");
                        stext.AppendLine("Ex.message = " + ex.Message);
                        stext.AppendLine("--------------------------- ");
                        stext.AppendLine("Ex.StackTrace = " + ex.StackTrace);
                        stext.AppendLine("=================================== ");
                        ex = ex.InnerException;
                        i++;
                    }
                    stext.AppendLine("--------------------------- ");
                }
                finally
                {
                    mSmtpClient.Dispose();
                }

            }
            else if (emailServerType == 1)
            {
                // Route 1 fills in missing values before handing off: reply-to defaults to
                // fromMailAddress, the sender name to EmailSenderID, and with no bcc and
                // copy-sender allowed, the reply-to address becomes the BCC. Example: bcc "",
                // replyToID null and fromMailAddress "F" give replyToID F and bcc F.
                if (fromMailAddress != "" && (replyToID == null || replyToID == ""))
                    replyToID = fromMailAddress;
                if (EmailSenderName == "")
                    EmailSenderName = EmailSenderID;

                if (ccBcc && messageSource != "Scheduled Intimations" && bcc == "" && replyToID != "")
                    bcc = bccEmailIDs = replyToID;
                EMailMessageInputInfo mailInputInfoObj = new EMailMessageInputInfo(EmailSenderID, EmailSenderName,
                                                                                    to, subject, body, bcc, replyToID,
                                                                                    mailAttachment, cc);
                EmailSendResultInfo sendResultObj = null;
                NetCoreMailLib netCoreMailLibObj = new NetCoreMailLib();
                sendResultObj = netCoreMailLibObj.SendMail(mailInputInfoObj);
                // Exceptions from NetCoreMailLib are not caught here; they reach the caller, and
                // the trace file is not written.
                mailResponse = sendResultObj.ResponseFromServer;
            }
            else if (emailServerType == 2)
            {
                try
                {
                    // Route 2 reloads the account settings on every send. A missing or non-numeric
                    // port makes Convert.ToInt32 fail inside this try, and the failure is reported
                    // like any send error.
                    GetGMAILDetails();
                    SmtpClient GMAIL = new SmtpClient(GMAILHost, Convert.ToInt32(GMAILPort));
                    GMAIL.Credentials = new NetworkCredential(GMAILUserName, GMAILPassword);
                    GMAIL.EnableSsl = EnableSsl;
                    GMAIL.Send(mailMessage);
                    GMAIL.Dispose();
                }
                catch (Exception gmailEx)
                {
                    stext.AppendLine("--------------------------- ");
                    MailResponse = "ERROR " + gmailEx.Message + "  " + Convert.ToString(gmailEx.InnerException);
                    stext.AppendLine("---OTHER EXCEPTION--- ");
                    int i = 1;
                    while (gmailEx != null)
                    {
                        stext.AppendLine(" Level " + i.ToString());
                        stext.AppendLine("--------------------------- ");
                        stext.AppendLine("Ex.message = " + gmailEx.Message);
                        stext.AppendLine("--------------------------- ");
                        stext.AppendLine("Ex.StackTrace = " + gmailEx.StackTrace);
                        stext.AppendLine("=================================== ");
                        gmailEx = gmailEx.InnerException;
                        i++;
                    }
                    stext.AppendLine("--------------------------- ");
                }
            }

            // The trace of each send of a minute is added to that minute's file; a trace that
            // cannot be written, as when the folder is missing, leaves the send's result as it is.
            try
            {
                // The trace is written after the route has run, so it includes the send's result
                // or error.
                File.AppendAllText(@"D:\WindowsServices\Scheduler_log\Batch1\" + DateTime.Now.ToString("ddMMyyyyHHmm") + "SMTPSENDERRR.LOG", stext.ToString());
            }
            catch { }
            mailMessage.Dispose();
            mSmtpClient.Dispose();

        }
        #endregion Method SendMail

        #region Get From Mail Address
        /// <summary>
        /// Gets and Sets From Mail Address from the settings DB
        /// </summary>
        private string GetFromMailAddress()
        {
            // Reads settings 6, 43, 44 and 45 for the session user (user 1 if reading the session
            // throws; a missing value gives 0) and sets fromMailAddress, EmailSenderName and
            // EmailSenderID as side effects. Setting 6 supplies the from address (its first
            // comma-separated entry only), 43 the display name, and 44 a noreply sender ID. If
            // setting 45 is present and 0, the setting 6 address becomes the sender ID instead.
            // After that, the fallbacks are IFAEmailID, then a fixed support address.
            IConfigurationSettingsBridge spObj = null;
            ConfigurationSettingsBridgeFactory spFactoryObj = null;
            CreateDataConfig createDataConfig = null;
            DataTable appModesdt = null;
            DataView dVue = null;
            string eMailAdd = "";
            int userId = 0;
            bool webAppMasterMail = true;
            try
            {
                createDataConfig = new Bralerio.AppServices.Messaging.CreateDataConfig();
                // A set dBInUse picks the two-argument overload, so dbKey applies only when a
                // database name is set.
                if (dBInUse == null)
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject());
                else
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject(dBInUse, dbKey));
                spObj = spFactoryObj.GetConfigurationSettingsBridge(VMGoldConfigurationSettings.WealthMagicSettings);

                //Assumption is - Default Application Configuration - AppModeID should always be - 4
                //ie Web Application Mode
                try
                { userId = Convert.ToInt32(HttpContext.Current.Session["UserID"]); }
                catch
                { userId = 1; }
                appModesdt = spObj.GetSettings(userId, 4);
                dVue = appModesdt.DefaultView;
                dVue.RowFilter = "SettMastID IN(6,43,44,45)";
                // When no rows match, nothing changes and the current EmailSenderID is returned.
                if (dVue.Count >= 1)
                {

                    // Setting 45 is stored as a number, and Convert.ToInt16 followed by ToBoolean
                    // treats any non-zero value as true. Example: "0" gives false, so below, the
                    // setting 6 address replaces the noreply sender ID.
                    if (dVue.ToTable().Select("SettMastID=45").Length != 0)
                    {
                        //This is consider as Flag for Email From New,if we make it true then it will Bring Email from->IFASettingsMaster.Email1 Or Email2.
                        webAppMasterMail = Convert.ToBoolean(Convert.ToInt16(dVue.ToTable().Select("SettMastID=45")[0]["SettValue"]));
                    }

                    // Cleared before the loop so that values from an earlier call on this instance
                    // do not carry into this lookup.
                    EmailSenderName = "";
                    EmailSenderID = "";

                    // Rows are read in DataView order; if more than one row has the same ID, the
                    // last one wins.
                    for (int i = 0; i < dVue.Count; i++)
                    {
                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "6")
                        {
                            eMailAdd = Convert.ToString(dVue[i]["SettValue"]);
                            if (eMailAdd.Contains(","))
                            {
                                eMailAdd = eMailAdd.Split(',')[0];
                            }
                            fromMailAddress = eMailAdd;
                        }
                        else
                        {
                            eMailAdd = null;
                        }


                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "43")
                            EmailSenderName = Convert.ToString(dVue[i]["SettValue"]);

                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "44")
                            EmailSenderID = "noreply." + Convert.ToString(dVue[i]["SettValue"]) + "@portal.example";
                    }

                    if (!webAppMasterMail)
                    {
                        EmailSenderID = fromMailAddress;
                    }
                    if (EmailSenderID == "")
                    {
                        if (IFAEmailID != null && IFAEmailID != "")
                            EmailSenderID = IFAEmailID;
                        else
                            EmailSenderID = "support@portal.example";
                    }

                    // fromMailAddress ends up equal to the returned sender ID, so later sends on
                    // this instance skip this lookup and reuse the address.
                    fromMailAddress = EmailSenderID;
                }
                return EmailSenderID;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (createDataConfig != null)
                {
                    createDataConfig.DisposeDataConfigObject();
                }
                appModesdt = null;
                dVue = null;
            }
        }
        #endregion

        /// <summary>
        /// Checks whether the sender should be copied on manually sent emails.
        /// </summary>
        /// <returns></returns>
        private bool CheckBCCforManualEmails()
        {
            // Returns setting 84 as a boolean, where any non-zero value means true, and defaults
            // to true when the row is missing or empty; lookup errors are rethrown, and the
            // connection is still disposed in finally.
            IConfigurationSettingsBridge spObj = null;
            ConfigurationSettingsBridgeFactory spFactoryObj = null;
            CreateDataConfig createDataConfig = null;
            DataTable appModesdt = null;
            DataView dVue = null;
            int userId = 0;
            bool ccBcc = true;
            try
            {
                createDataConfig = new Bralerio.AppServices.Messaging.CreateDataConfig();
                if (dBInUse == null)
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject());
                else
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject(dBInUse, dbKey));
                spObj = spFactoryObj.GetConfigurationSettingsBridge(VMGoldConfigurationSettings.WealthMagicSettings);

                try
                { userId = Convert.ToInt32(HttpContext.Current.Session["UserID"]); }
                catch
                { userId = 1; }
                appModesdt = spObj.GetSettings(userId, 4);
                dVue = appModesdt.DefaultView;
                dVue.RowFilter = "SettMastID IN(84)";


                if (dVue.Count >= 1)
                {
                    if (dVue[0]["SettValue"] != DBNull.Value && dVue[0]["SettValue"].ToString() != "" && Convert.ToString(dVue[0]["SettMastID"]) == "84")
                        ccBcc = Convert.ToBoolean(Convert.ToInt16(dVue[0]["SettValue"]));
                }

                return ccBcc;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (createDataConfig != null)
                {
                    createDataConfig.DisposeDataConfigObject();
                }
                appModesdt = null;
                dVue = null;
            }
        }
        /// <summary>
        /// Loads route 2's host (86), port (87), user (88), password (89, stored encrypted and
        /// decrypted here with the shared Security helper) and SSL flag (94) into fields. Settings
        /// that are missing or empty leave the fields unchanged, so values from an earlier call on
        /// this instance remain.
        /// </summary>
        private void GetGMAILDetails()
        {
            IConfigurationSettingsBridge spObj = null;
            ConfigurationSettingsBridgeFactory spFactoryObj = null;
            CreateDataConfig createDataConfig = null;
            DataTable appModesdt = null;
            DataView dVue = null;
            int userId = 0;
            Bralerio.Shared.Security sec = null;
            try
            {
                createDataConfig = new Bralerio.AppServices.Messaging.CreateDataConfig();
                if (dBInUse == null)
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject());
                else
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject(dBInUse, dbKey));
                spObj = spFactoryObj.GetConfigurationSettingsBridge(VMGoldConfigurationSettings.WealthMagicSettings);

                try
                { userId = Convert.ToInt32(HttpContext.Current.Session["UserID"]); }
                catch
                { userId = 1; }
                appModesdt = spObj.GetSettings(userId, 4);
                dVue = appModesdt.DefaultView;
                dVue.RowFilter = "SettMastID IN(86,87,88,89,94)";
                if (dVue.Count >= 1)
                {
                    sec = new Bralerio.Shared.Security();
                    for (int i = 0; i < dVue.Count; i++)
                    {
                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "86")
                            GMAILHost = Convert.ToString(dVue[i]["SettValue"]);

                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "87")
                            GMAILPort = Convert.ToString(dVue[i]["SettValue"]);

                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "88")
                            GMAILUserName = Convert.ToString(dVue[i]["SettValue"]);

                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "89")
                        {
                            GMAILPassword = Convert.ToString(dVue[i]["SettValue"]);
                            GMAILPassword = sec.Decrypt("DECRYPTION_KEY_PLACEHOLDER", GMAILPassword);
                        }

                        if (dVue[i]["SettValue"] != DBNull.Value && dVue[i]["SettValue"].ToString() != "" && Convert.ToString(dVue[i]["SettMastID"]) == "94")
                            EnableSsl = Convert.ToBoolean(Convert.ToInt16(dVue[i]["SettValue"]));
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (createDataConfig != null)
                {
                    createDataConfig.DisposeDataConfigObject();
                }
                appModesdt = null;
                dVue = null;
            }
        }
        #region Get Signature Method
        /// <summary>
        /// Gets signature for html mail body, if avilable.
        /// </summary>
        /// <param name="htmlBody"></param>
        private void GetSignature(StringBuilder htmlBody)
        {
            // Loads the signature once per instance and appends it to htmlBody on every call;
            // later calls reuse the cached text without querying the database.
            IConfigurationSettingsBridge spObj = null;
            ConfigurationSettingsBridgeFactory spFactoryObj = null;
            CreateDataConfig createDataConfig = null;
            DataTable appModesdt = null;
            DataView dVue = null;
            int userId = 0;
            try
            {
                if (signature == null)
                {
                    signature = new StringBuilder();
                    createDataConfig = new Bralerio.AppServices.Messaging.CreateDataConfig();
                    spFactoryObj = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject());
                    spObj = spFactoryObj.GetConfigurationSettingsBridge(VMGoldConfigurationSettings.WealthMagicSettings);
                    //Assumption is - Default Application Configuration - AppModeID should always be - 4
                    //ie Web Application Mode
                    try
                    { userId = Convert.ToInt32(HttpContext.Current.Session["UserID"]); }
                    catch
                    { userId = 1; }
                    appModesdt = spObj.GetSettings(userId, 4);
                    dVue = appModesdt.DefaultView;
                    dVue.RowFilter = "SettMastID IN(6,7,8,9,10,11,12)";
                    // The signature is the third row of the filtered view (index 2), so it depends
                    // on DataView order over settings 6 to 12. With fewer than three rows, the
                    // empty signature is still cached, and later calls do not retry.
                    if (dVue.Count > 2)
                    {
                        signature.Append("<br>");
                        signature.Append(Convert.ToString(dVue[2]["SettValue"]));

                        signature.Append("<br>");
                    }

                    htmlBody.Append(signature.ToString());
                }
                else
                {
                    //Operation on HTML string, if multiple email are to be sent using same mail object.
                    htmlBody.Append(signature.ToString());
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (createDataConfig != null)
                {
                    createDataConfig.DisposeDataConfigObject();
                }
                appModesdt = null;
                dVue = null;
            }
        }
        #endregion

        /// <summary>
        /// Send mail through WebMail.
        /// </summary>
        /// <param name="mSmtpClient"></param>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="mailAttachment"></param>
        internal static void SendMail(SmtpClient mSmtpClient, string to, string subject, string content, string[] mailAttachment)
        {
            // Sends through the CDO-based System.Web.Mail API, which takes the server port,
            // credentials and SSL as message fields rather than client properties. The From
            // address is the SMTP user name, and an empty to sends the mail to that same account.
            System.Web.Mail.MailMessage _Message = null;

            string strServer = "";
            string strUser = "";
            string strPass = "";
            string strPort = "";

            try
            {
                strServer = mSmtpClient.Host;
                strPort = mSmtpClient.Port.ToString();
                // Reuses the NetworkCredential supplied by the configuration, so the password is
                // read here in plain form and handed to CDO.
                NetworkCredential nc = (NetworkCredential)mSmtpClient.Credentials.GetCredential(strServer, mSmtpClient.Port, "");
                strUser = nc.UserName;
                strPass = nc.Password;

                //'Creating a new system.web.mail object
                _Message = new System.Web.Mail.MailMessage();
                // In CDO terms, sendusing 2 sends over the network to an SMTP port,
                // smtpauthenticate 1 selects basic authentication, and smtpconnectiontimeout is in
                // seconds.
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", strPort);
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", strUser);
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", strPass);
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout", 60);
                _Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", true);
                _Message.BodyFormat = System.Web.Mail.MailFormat.Html;
                if (to == "")
                    _Message.To = strUser;
                else
                    _Message.To = to;

                if (mailAttachment != null)
                {
                    foreach (string filePath in mailAttachment)
                    {
                        if (filePath != null)
                        {
                            if (File.Exists(filePath))
                            {
                                _Message.Attachments.Add(new System.Web.Mail.MailAttachment(filePath));
                            }
                        }
                    }
                }

                // Just before sending, the server is set on the static SmtpMail.SmtpServer, a
                // process-wide value shared with every other System.Web.Mail sender.
                _Message.From = strUser;
                _Message.Subject = subject;
                _Message.Body = content;
                //'this is where we get our value.
                System.Web.Mail.SmtpMail.SmtpServer = strServer;

                //'Sending message. and yes sometimes messages cannot be send due to lack of memory issue
                System.Web.Mail.SmtpMail.Send(_Message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _Message = null;
            }
        }

        #endregion
    }
}
