/*
 * Sends SMS messages and checks the account balance through an HTTP gateway whose request URLs are
 * templates held in app settings. Bracketed tokens in each template are replaced with the gateway
 * user name, password, sender id, mobile number and URL-encoded text. SendWebRequest then fetches
 * the URL with a GET, and the plain-text reply is checked. GetSenderID reads per-user settings
 * through the configuration bridge, picking the database from DbInUse and DBKey when they were
 * set, and also loads the brand name that SendSMS appends to the text. SendSMS clears
 * StatusResponse and SMSURLReqResponse before it fills them, so after each call they describe only
 * that message.
 */
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;


using Bralerio.AppServices.IBridge.VMGold;
using Bralerio.AppServices.BridgeFactory.VMGold;
using Bralerio.Shared.VMGold;


namespace Bralerio.AppServices.Messaging
{
    class SMSLib
    {
        #region Const

        /// <summary>
        /// App setting keys whose values are the URL templates for the balance check and for
        /// sending.
        /// </summary>
        private const string CHECK_BAL_URL_KEY = "CheckBalanceURL";
        private const string SEND_SMS_URL_KEY = "SendSMSURL";

        //Replace Const

        private const string USER_NAME = "[USER_NAME]";
        private const string PASSWORD = "[PASSWORD]";
        private const string MOBI_NUMB = "[MOBI_NUMB]";
        private const string SENDER_ID = "[SENDER_ID]";
        private const string MESSAGE = "[MESSAGE]";

        //Key for Username and Password from Config Settings

        private const string SMS_GATE_USER_NAME = "SMSGateUserName";
        private const string SMS_GATE_PASSWORD = "SMSGatePassword";
        private const string SMS_GATE_SENDER_ID = "SMSGateSenderId";

        #endregion

        #region Private Variables
        /// <summary>
        /// After a successful send, statusResponse holds the value quoted in the gateway's reply
        /// and smsURLReqResponse holds the full request URL.
        /// </summary>
        private string statusResponse = string.Empty;
        private string smsURLReqResponse = string.Empty;
        private string dBInUse = null;
        private string dBKey = null;
        private string senderID = string.Empty;
        /// <summary>
        /// Filled from setting 116 by GetSenderID and appended to every message by SendSMS; it
        /// keeps its previous value when that setting row is absent.
        /// </summary>
        private string smsbrandname = string.Empty;
        #endregion

        #region Public Variables
        // brand name
        internal string SMSbrandname
        {
            set
            {
                smsbrandname = value;

            }
            get
            {
                return smsbrandname;
            }
        }
        // sender ID
        internal string SenderID
        {
            set
            {
                senderID = value;

            }
            get
            {
                return senderID;
            }
        }
        // Status Response
        internal string StatusResponse
        {
            set
            {
                statusResponse = value;

            }
            get
            {
                return statusResponse;
            }
        }

        // sms request / response if result code = 10
        internal string SMSURLReqResponse
        {
            set
            {
                smsURLReqResponse = value;

            }
            get
            {
                return smsURLReqResponse;
            }
        }
        // dbInUse
        internal string DbInUse
        {
            // Write-only; while DbInUse stays null, GetSenderID uses the default data
            // configuration and ignores DBKey.
            set
            {
                dBInUse = value;
            }
        }
        internal string DBKey
        {
            set
            {
                dBKey = value;
            }
        }
        #endregion


        /// <summary>
        /// Returns true only when the gateway reply starts with "MessageSent"; any other reply
        /// gives false. Exceptions from configuration or from the request are rethrown to the
        /// caller.
        /// </summary>
        public bool SendSMS(string mobiNumb, string message)
        {
            bool isSMSSent = false;
            string sendSMSURL = string.Empty;
            string smsurlresponse = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            string senderId = string.Empty;

            try
            {
                // Cleared first because one instance can serve a whole batch, and a failed send
                // must not report the values of the previous message.
                statusResponse = string.Empty;
                smsURLReqResponse = string.Empty;

                sendSMSURL = ConfigurationManager.AppSettings[SEND_SMS_URL_KEY];
                // HtmlDecode turns entity-encoded characters stored in the setting, such as &amp;,
                // back into the literal characters of the URL.
                sendSMSURL = HttpUtility.HtmlDecode(sendSMSURL);
                username = ConfigurationManager.AppSettings[SMS_GATE_USER_NAME];
                password = ConfigurationManager.AppSettings[SMS_GATE_PASSWORD];
                // GetSenderID has to run before the next line because it is what loads
                // smsbrandname. The sender id itself falls back to the SMSGateSenderId app
                // setting.
                senderId = GetSenderID();
                // Sender ID will be replace with a brand name
                if (smsbrandname != "") message = message + " - " + smsbrandname;
                sendSMSURL = sendSMSURL.Replace(USER_NAME, username);
                sendSMSURL = sendSMSURL.Replace(PASSWORD, password);
                sendSMSURL = sendSMSURL.Replace(SENDER_ID, senderId);
                sendSMSURL = sendSMSURL.Replace(MOBI_NUMB, mobiNumb);
                // Only the message is URL-encoded, so spaces and symbols in the text survive in
                // the query string; the other values are inserted unchanged.
                sendSMSURL = sendSMSURL.Replace(MESSAGE, HttpUtility.UrlEncode(message));

                smsurlresponse = SendWebRequest(sendSMSURL);

                if (smsurlresponse.StartsWith("MessageSent"))
                {
                    smsURLReqResponse = sendSMSURL;
                    isSMSSent = true;

                    if (smsurlresponse.Contains("GUID"))
                    {
                        // The pattern captures the text between the first pair of double quotes,
                        // so a reply of MessageSent GUID="7f3a" stores 7f3a.
                        statusResponse = Regex.Match(smsurlresponse, "\\\"(.*?)\\\"").Groups[1].Value;

                    }
                }
            }

            catch
            {
                throw;
            }

            finally
            {

            }
            return isSMSSent;
        }

        /// <summary>
        /// Reads the gateway balance and returns 10 once the reply has been split and parsed. The
        /// reply is expected as two comma-separated parts like Limit='500',Used='120', which parse
        /// to 500 and 120. A reply without a comma throws IndexOutOfRangeException, which is
        /// rethrown, and non-numeric parts leave the values at 0.
        /// </summary>
        public int CheckCredit()
        {
            int idResultStatus = 0;
            int iQuota = 0;
            int iQUsed = 0;
            string CheckBalURL = string.Empty;
            string sz_Status = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            string[] arrSMSGateStatus = null;

            try
            {
                //Get URL from Config Settings
                CheckBalURL = ConfigurationManager.AppSettings[CHECK_BAL_URL_KEY];
                CheckBalURL = HttpUtility.HtmlDecode(CheckBalURL);

                //Get Username and Password from Config Settings
                username = ConfigurationManager.AppSettings[SMS_GATE_USER_NAME];
                password = ConfigurationManager.AppSettings[SMS_GATE_PASSWORD];

                //Replace USERNAME & PASSWORD for URL
                CheckBalURL = CheckBalURL.Replace(USER_NAME, username);
                CheckBalURL = CheckBalURL.Replace(PASSWORD, password);

                //Send Web Request
                sz_Status = SendWebRequest(CheckBalURL);
                arrSMSGateStatus = sz_Status.Split(',');
                arrSMSGateStatus[0] = arrSMSGateStatus[0].Replace("Limit=", "").Replace("'", "");
                arrSMSGateStatus[1] = arrSMSGateStatus[1].Replace("Used=", "").Replace("'", "");
                Int32.TryParse(arrSMSGateStatus[0], out iQuota);
                Int32.TryParse(arrSMSGateStatus[1], out iQUsed);

                idResultStatus = 10;

            }
            catch
            {
                throw;
            }

            finally
            {

            }
            return idResultStatus;
        }

        #region Private Functions

        /// <summary>
        /// Issues a GET for the full URL and returns the whole response body. The stream is closed
        /// in finally even when reading fails, and the WebException for error status codes
        /// propagates to the caller.
        /// </summary>
        private string SendWebRequest(string requestURL)
        {
            WebResponse webResponse = null;
            Stream objStream = null;
            StreamReader objReader = null;
            HttpWebRequest webRequestObject = null;
            string strResponse = string.Empty;

            try
            {

                webRequestObject = (HttpWebRequest)WebRequest.Create(requestURL);
                webResponse = webRequestObject.GetResponse();
                objStream = webResponse.GetResponseStream();
                objReader = new StreamReader(objStream);
                strResponse = objReader.ReadToEnd();
                objStream.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (objStream != null)
                {
                    objStream.Close();
                    objStream = null;
                }
                webResponse = null;
                objReader = null;
            }

            return strResponse;
        }

        /// <summary>
        /// Returns the sender id from setting 41 of the current user's defaults, or the
        /// SMSGateSenderId app setting when that value is missing or empty. It also sets
        /// smsbrandname from setting 116.
        /// </summary>
        public string GetSenderID()
        {
            IConfigurationSettingsBridgeExtended iConfigSettings = null;
            ConfigurationSettingsBridgeFactory configSettingsBridgeFactory = null;
            CreateDataConfig createDataConfig = null;
            DataTable dTabConfigData = null;
            DataView dview = null;
            int iUserId = 0;
            int iIFAId = 0;
            string strSenderID = null;
            try
            {
                createDataConfig = new CreateDataConfig();
                if (dBInUse == null)
                    configSettingsBridgeFactory = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject());
                else
                    configSettingsBridgeFactory = new ConfigurationSettingsBridgeFactory(createDataConfig.GetDataConfigObject(dBInUse, dBKey));

                iConfigSettings = configSettingsBridgeFactory.GetConfigurationSettingsBridgeExtended(VMGoldConfigurationSettings.VMGOLD);

                // Get UserID from Session

                try
                {
                    // A missing session key gives null, which Convert.ToInt32 turns into 0 without
                    // throwing. The fallback of 1 applies only when the lookup itself throws, as
                    // when there is no current HTTP context or session.
                    iUserId = Convert.ToInt32(HttpContext.Current.Session["UserID"]);
                }
                catch
                {
                    iUserId = 1; // if the session is empty then, 1 is set to UserID
                }
                // Get IFA from Session
                try
                {
                    // As with UserID, both a missing key and a failed lookup end in 0 here.
                    iIFAId = Convert.ToInt32(HttpContext.Current.Session["IFAID"]);
                }
                catch
                {
                    iIFAId = 0; // if the session is empty then, 0 is set to IFAID
                }

                dTabConfigData = iConfigSettings.GetDefaultSettings(iUserId, 4, iIFAId).Tables[0];
                dview = dTabConfigData.DefaultView;
                // RowFilter narrows the table's DefaultView and only the first matching row is
                // read. A null or empty value leaves no sender id, so the app-setting fallback
                // below applies.
                dview.RowFilter = "SettMastID IN(41)";
                if (dview.Count >= 1)
                {
                    if (dview[0]["SettValue"] != DBNull.Value && dview[0]["SettValue"].ToString() != "")
                        strSenderID = Convert.ToString(dview[0]["SettValue"]);
                    else
                        strSenderID = null;
                }

                // This is the same DefaultView, and assigning RowFilter again replaces the 41
                // filter rather than adding to it.
                dview = dTabConfigData.DefaultView;
                dview.RowFilter = "SettMastID IN(116)";
                if (dview.Count >= 1)
                {
                    if (dview[0]["SettValue"] != DBNull.Value && dview[0]["SettValue"].ToString() != "")
                        smsbrandname = Convert.ToString(dview[0]["SettValue"]);
                    else
                        smsbrandname = "";
                }
                if (strSenderID == null || strSenderID == "")
                    strSenderID = ConfigurationManager.AppSettings[SMS_GATE_SENDER_ID];

                return strSenderID;
            }
            catch
            {
                throw;
            }

            finally
            {
                // The data config object is disposed on every path, including when a lookup
                // throws.
                if (createDataConfig != null)
                {
                    createDataConfig.DisposeDataConfigObject();
                }
                dTabConfigData = null;
                dview = null;
            }
        }

        #endregion

    }
}
