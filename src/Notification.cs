/*
 * Sends push notifications to single devices and reports the outcome as response text or a status
 * letter. Android devices are reached by an HTTPS POST of a JSON payload to the FCM send endpoint
 * (SendMessage) or the GCM endpoint (SendMessage_old), which returns the raw response body. iOS
 * devices are reached in one of two ways. pushMessage uses a token-authenticated APNs client built
 * from a per-IFA .p8 key. pushMessage_old writes a binary frame over a TLS socket that
 * authenticates with a per-IFA .p12 client certificate. Both certificate lookups fall back to
 * fixed files under the application's CertificateIOS folder when no per-IFA file exists, and
 * pushMessage leaves a readable outcome in IOSResponse.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Net.Sockets;


namespace Bralerio.AppServices.Messaging
{
    class Notification
    {
        #region Private Variables
        /// <summary>
        /// Holds the outcome text of the latest pushMessage call: a success sentence, "ErrorIOS "
        /// plus the APNs reason, or an exception message. When one instance serves many messages,
        /// it only reflects the most recent call.
        /// </summary>
        private string strIOSResponse = "";

        /// <summary>
        /// One client serves every pushMessage call, so repeated pushes reuse its connections.
        /// </summary>
        private static readonly System.Net.Http.HttpClient apnsHttpClient = new System.Net.Http.HttpClient(new System.Net.Http.WinHttpHandler());
        #endregion


        #region Public Variables
        public string IOSResponse
        {
            get
            {
                return strIOSResponse;
            }
            set
            {
                strIOSResponse = value;
            }
        }
        #endregion


        /// <summary>
        /// Posts to the GCM endpoint with a data-message layout and returns the response body. It
        /// returns null when any step throws, because the catch below discards every exception.
        /// ServerKey and SenderID fall back to fixed values when null or empty.
        /// </summary>
        internal string SendMessage_old(string deviceId, string message, string ServerKey = "", string SenderID = "")
        {
            string[] DeviceIds = null;
            string strQueryString = null;
            DeviceIds = (new List<string>() { deviceId }).ToArray();
            // Joining with "," between quotes and wrapping the result in quotes below yields a
            // JSON string array: ids a and b would give ["a","b"], and the single id here gives
            // ["id"].
            strQueryString = string.Join("\",\"", DeviceIds);
            string result = null;
            string strServerKey = string.Empty;
            string strSenderId = string.Empty;
            if (!string.IsNullOrEmpty(ServerKey))
                strServerKey = ServerKey;
            else
                strServerKey = "YOUR_GCM_SERVER_KEY";
            if (!string.IsNullOrEmpty(SenderID))
                strSenderId = SenderID;
            else
                strSenderId = "YOUR_GCM_SENDER_ID";
            try
            {
                // time_to_live is in seconds, so 2419200 is 28 days; the time field carries the
                // local send time as text. The message is escaped as a JSON string.
                string postData = "{\"collapse_key\":\"gcm_message\",\"time_to_live\":2419200,\"delay_while_idle\":false,\"data\": { \"message\" : \"" + HttpUtility.JavaScriptStringEncode(message) + "\",\"time\": \"" + System.DateTime.Now.ToString() + "\"},\"registration_ids\":[\"" + strQueryString + "\"]}";
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                System.Net.WebRequest tRequest = System.Net.WebRequest.Create("https://android.googleapis.com/gcm/send");

                tRequest.Method = "post";
                tRequest.ContentType = " application/json";
                tRequest.Headers.Add(string.Format("Authorization: key={0}", strServerKey));
                tRequest.Headers.Add(string.Format("Sender: id={0}", strSenderId));
                // ContentLength is set to the UTF-8 byte count before GetRequestStream, because
                // the whole body is then written in one piece.
                tRequest.ContentLength = bytes.Length;
                System.IO.Stream dataStream = tRequest.GetRequestStream();
                dataStream.Write(bytes, 0, bytes.Length);
                dataStream.Close();
                // GetResponse sends the request and throws a WebException for error status codes,
                // which lands in the catch and leaves result null.
                System.Net.WebResponse tResponse = tRequest.GetResponse();
                dataStream = tResponse.GetResponseStream();
                System.IO.StreamReader tReader = new System.IO.StreamReader(dataStream);

                result = tReader.ReadToEnd();
                tReader.Close();
                dataStream.Close();
                tResponse.Close();
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Posts a notification message for one device token to the FCM send endpoint and returns
        /// the raw response body. There is no catch here, so network errors and the WebException
        /// for error status codes reach the caller, which counts any non-blank return as success.
        /// An empty key or sender argument falls back to a fixed value.
        /// </summary>
        public string SendMessage(string deviceId, string message, string ServerKey = "", string SenderID = "")
        {
            string strServerKey = "";
            string strSenderId = "";
            if (!string.IsNullOrEmpty(ServerKey))
                strServerKey = ServerKey;
            else
                strServerKey = "YOUR_FCM_SERVER_KEY";

            if (!string.IsNullOrEmpty(SenderID))
                strSenderId = SenderID;
            else
                strSenderId = "YOUR_FCM_SENDER_ID";
            System.Net.WebRequest tRequest = System.Net.WebRequest.Create(ConfigurationManager.AppSettings["FCMSendURL"]);
            tRequest.Method = "post";
            tRequest.ContentType = "application/json";
            tRequest.Headers.Add(string.Format("Authorization: key={0}", strServerKey));
            tRequest.Headers.Add(string.Format("Sender: id={0}", strSenderId));

            // Serialized by JavaScriptSerializer into {"to":..., "notification":{"body":...,
            // "title":"", "icon":"myicon"}}; the serializer handles JSON escaping of deviceId and
            // message.
            var fcmMessage = new
            {
                to = deviceId,
                notification = new
                {
                    body = message,
                    title = "",
                    icon = "myicon"
                }
            };

            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            // serialize the json object into string.  
            string sJSON = oSerializer.Serialize(fcmMessage);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sJSON);
            tRequest.ContentLength = bytes.Length;
            System.IO.Stream dataStream = tRequest.GetRequestStream();
            dataStream.Write(bytes, 0, bytes.Length);
            dataStream.Close();
            System.Net.WebResponse tResponse = tRequest.GetResponse();
            dataStream = tResponse.GetResponseStream();
            System.IO.StreamReader tReader = new StreamReader(dataStream);

            string sResponseFromServer = tReader.ReadToEnd();
            tReader.Close();
            dataStream.Close();
            tResponse.Close();
            return sResponseFromServer;
        }


        /// <summary>
        /// Sends one alert through the binary APNs gateway on port 2195, over a TLS socket
        /// authenticated with a client certificate. It returns "S" once the frame is written, and
        /// "F" when the handshake, the write or any earlier step fails.
        /// </summary>
        internal string pushMessage_old(string deviceId, string message, int IFAId,int WMPRO)
        {
            TcpClient client = null;
            try
            {
                // Spaces are stripped so that a token given in grouped form, such as "ab12 cd34",
                // becomes the continuous hex string HexString2Bytes expects.
                string deviceToken = deviceId.Replace(" ", "");
                int port = 2195;
                string hostname = "gateway.push.apple.com";


                // A per-IFA .p12 file takes priority; WMPRO chooses between the two shared
                // certificate files only when GetIOSCertificate returns an empty string.
                string certificatePath = GetIOSCertificate(IFAId);
                if (WMPRO == 1)
                {
                    certificatePath = (certificatePath == string.Empty ? HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\CertificatesMyWealthPro.p12" : certificatePath);
                }
                else
                {
                    certificatePath = (certificatePath == string.Empty ? HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\Certificates.p12" : certificatePath);
                }
               

                string certificatePassword = "YOUR_CERTIFICATE_PASSWORD";
                // MachineKeySet keeps the imported private key in the machine key store rather
                // than in the current user's profile.
                X509Certificate2 clientCertificate = new X509Certificate2(certificatePath, certificatePassword, X509KeyStorageFlags.MachineKeySet);
                X509Certificate2Collection certificatesCollection = new X509Certificate2Collection(clientCertificate);
                client = new TcpClient(hostname, port);
                // ValidateServerCertificate decides during the handshake whether the gateway's
                // certificate is accepted; a false return makes AuthenticateAsClient throw
                // AuthenticationException.
                SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

                //try to authenticate
                try
                {
                    sslStream.AuthenticateAsClient(hostname, certificatesCollection, SslProtocols.Tls12, false);
                }
                catch (AuthenticationException)
                {
                    Console.WriteLine("Authentication failed");
                    client.Close();
                    return "F";
                }

                string json = "";
                //create a memory stream and write each of the frame items to it
                MemoryStream memoryStream = new MemoryStream();
                // The frame is assembled in memory and then written to the TLS stream in one call.
                // Its layout is command byte 0, a two-byte big-endian token length of 32, the
                // token bytes, a two-byte big-endian payload length, then the payload.
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write((byte)0); //The command
                writer.Write((byte)0); //The first byte of the deviceId length (big-endian first byte)
                writer.Write((byte)32); //The deviceId length (big-endian second byte)
                //The deviceId, which needs to be re-written as binary data,
                //not as a base64 string.
                byte[] deviceTokenBinary = HexString2Bytes(deviceToken);
                // Only prints the token bytes to the console; the frame itself is written on the
                // next line.
                WriteMultiLineByteArray(deviceTokenBinary);
                writer.Write(deviceTokenBinary);

                // The badge count is fixed at 20 for every message.
                int MessageCount = 20;

                Debug.WriteLine("during testing via device!");
                json = "{\"aps\":{\"alert\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\",\"content-available\":\"1\",\"badge\":" + MessageCount + ",\"sound\":\"mailsent.wav\"},\"acme1\":\"bar\",\"acme2\":42}";
                
                // The length is that of the payload's UTF-8 bytes, high byte first.
                byte[] bPayload = Encoding.UTF8.GetBytes(json);
                writer.Write((byte)(bPayload.Length >> 8)); //First byte of payload length; (big-endian first byte)
                writer.Write((byte)bPayload.Length); //payload length (big-endian second byte)
                writer.Write(bPayload);
                writer.Flush();
                byte[] array = memoryStream.ToArray();
                Debug.WriteLine("This is being sent...\n\n");
                Debug.WriteLine(array);

                try
                {
                    sslStream.Write(array);
                    sslStream.Flush();
                }
                catch
                {
                    Debug.WriteLine("Write failed buddy!!");
                    client.Close();
                    return "F";
                }
               
                client.Close();
                Debug.WriteLine("Client closed.");

              
            }
            catch
            {
                client?.Close();
                return "F";
            }
            return "S";
        }

        /// <summary>
        /// Sends one alert through APNs with token-based authentication and returns "S" or "F",
        /// leaving a readable outcome in IOSResponse. Every exception is caught, written to a daily
        /// log file and turned into "F"; this includes the ArgumentOutOfRangeException thrown for
        /// unhandled rejection reasons.
        /// </summary>
        internal async System.Threading.Tasks.Task<string> pushMessage(string deviceId, string message, int IFAId, string KeyID, string TeamID, string BundleID, int WMPRO)
        {
            // The name joins day, month and year without padding, so day 5 of month 3 gives
            // NotificationLog_53 followed by the year. The folder comes from the WMTempLog app
            // setting.
            string errorFile = "\\ErrorLog\\NotificationLog_" + System.DateTime.Now.Day.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Year.ToString() + ".txt";
            string wmTempLogPath = ConfigurationManager.AppSettings["WMTempLog"];
            string outPutFileName = wmTempLogPath + errorFile;

            try
            {
                string deviceToken = deviceId.Replace(" ", "");
                string CertFilePath = GetIOSAPNSCertificate(IFAId);
                string BUNDLEID = "";
                string KEYID = "";
                string TEAMID = "";
                // The caller's key id, team id and bundle id are used only as a set. If any of
                // them is null or an empty string, all three come from fixed values, with WMPRO
                // choosing the bundle id.
                if (!string.IsNullOrEmpty(KeyID) && !string.IsNullOrEmpty(TeamID) && !string.IsNullOrEmpty(BundleID))
                {
                    KEYID = KeyID;
                     TEAMID = TeamID;
                     BUNDLEID = BundleID;
                }
                else
                {
                    KEYID = "YOUR_APNS_KEY_ID";
                     TEAMID = "YOUR_APNS_TEAM_ID";
                    if (WMPRO == 1)
                        BUNDLEID = "com.bralerio.mywealthpro";
                    else
                        BUNDLEID = "com.bralerio.mywealth";
                }
                var options = new ApnsJwtOptions()
                {
                    BundleId = BUNDLEID,
                    CertFilePath = (CertFilePath == string.Empty ? HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\MyWealthAPNS_AuthKey_YOUR_APNS_KEY_ID.p8" : CertFilePath),
                    KeyId = KEYID,
                    TeamId = TEAMID
                };

                var apns = ApnsClient.CreateUsingJwt(apnsHttpClient, options);
                var push = new ApplePush(ApplePushType.Alert)
                    .AddAlert("title", message)
                    .AddToken(deviceToken);

                // The send is awaited inside the try so that its failures are caught below and
                // become "F".
                var response = await apns.Send(push);

                if (response.IsSuccessful)
                {
                    strIOSResponse = "An alert push has been successfully sent!";
                }
                else
                {
                    // Only BadCertificateEnvironment is handled without an exception: it records
                    // the reason in IOSResponse and the method goes on to return "S". Any other
                    // reason throws, and the catch below turns that into "F".
                    switch (response.Reason)
                    {
                        case ApnsResponseReason.BadCertificateEnvironment:
                            Console.WriteLine("Failed to send a push, APNs reported an error: " + response.ReasonString);
                            strIOSResponse = "ErrorIOS " + response.ReasonString;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Reason", response.Reason, null);
                    }
                }
            }
            catch (Exception ex)
            {
                strIOSResponse = ex.Message;

                // Failures while writing the log, such as a missing folder, are ignored, so the
                // method still returns "F" with the exception message in IOSResponse.
                try
                {
                    using (StreamWriter logFile = new StreamWriter(outPutFileName, true))
                    {
                        logFile.WriteLine(ex.Message);
                        logFile.WriteLine(ex.InnerException);
                        logFile.WriteLine(ex.StackTrace);
                    }
                }
                catch { }
                return "F";
            }

            return "S";
        }
        /// <summary>
        /// Converts a hex string two characters at a time, so "0aFF" becomes {0x0A, 0xFF}. Null,
        /// odd-length input or a non-hex pair returns null.
        /// </summary>
        private byte[] HexString2Bytes(string hexString)
        {
            if (hexString == null)
                return null;
            int NumberChars = hexString.Length;
            // check input string length is an even number or not
            if (NumberChars % 2 == 1)
            {
                return null;
            }
            //define result buffer
            int byteLength = NumberChars / 2;
            byte[] bytes = new byte[byteLength];
            try
            {
                // converting
                for (int i = 0; i != byteLength; ++i)
                {
                    bytes[i] = Byte.Parse(hexString.Substring(i * 2, 2), NumberStyles.HexNumber);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return bytes;
        }
        public static bool ValidateServerCertificate(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
        {
            // If there are no policy errors it means 
            // the host name suggested by the certificate 
            // matches the requested host name,
            // that the certificate has not expired and has 
            // been signed by CA that is trusted on this machine
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // Output diagnostic error message in no success
            Console.WriteLine("Certificate error: {0}", sslPolicyErrors);

            // Do not allow inccorrect certificate
            return false;
        }
        /// <summary>
        /// Prints bytes as dash-separated hex, 20 bytes per line, with a trailing dash on each line
        /// that continues. For a 32-byte token, the loop prints bytes 0 to 19 and stops at i = 20
        /// because 20 is not below 12; the last line then prints bytes 20 to 31. Arrays of 20 bytes
        /// or fewer skip the loop and print on one line. A null array throws here, which in
        /// pushMessage_old ends in its outer catch.
        /// </summary>
        public static void WriteMultiLineByteArray(byte[] bytes)
        {
            Console.WriteLine("initial byte array");
            Console.WriteLine("------------------");
            int i;
            for (i = 0; i < bytes.Length - 20; i += 20)
            {
                Console.Write(BitConverter.ToString(bytes, i, 20));
                Console.WriteLine("-"); //line continues
            }
            Console.WriteLine(BitConverter.ToString(bytes, i));
            Console.WriteLine();
        }

        /// <summary>
        /// Returns the path of CertificateIOS\&lt;IFAId&gt;.p12 under the application's physical
        /// folder when that file exists, otherwise an empty string, which callers take as the
        /// signal to use a shared certificate. For IFAId 12 it checks ...\CertificateIOS\12.p12.
        /// </summary>
        internal string GetIOSCertificate(int IFAId)
        {
            string CertFilePath = string.Empty;
            try
            {
                if (System.IO.File.Exists(HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\" + IFAId.ToString() + ".p12"))
                {
                    CertFilePath = HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\" + IFAId.ToString() + ".p12";
                }
            }
            catch (Exception)
            {

            }
            return CertFilePath;

        }
        /// <summary>
        /// Does the same lookup as GetIOSCertificate but for a .p8 key file, for pushMessage; an
        /// empty return selects the shared key file.
        /// </summary>
        internal string GetIOSAPNSCertificate(int IFAId)
        {
            string CertFilePath = string.Empty;
            try
            {
                if (System.IO.File.Exists(HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\" + IFAId.ToString() + ".p8"))
                {
                    CertFilePath = HostingEnvironment.ApplicationPhysicalPath + "CertificateIOS\\" + IFAId.ToString() + ".p8";
                }
            }
            catch (Exception)
            {

            }
            return CertFilePath;

        }
    }
}
