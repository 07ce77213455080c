namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Configures an <see cref="ApnsClient"/> to send notifications using authentication with JSON Web Tokens
    /// </summary>
    public class ApnsJwtOptions
    {
        public string CertFilePath { get; set; }
        public string CertContent { get; set; }


        /// <summary>
        /// Your 10-character Key Id. You can find this under 'Certificates, IDs & Profiles > Keys' in the
        /// Apple Developer Portal.
        /// </summary>
        public string KeyId { get; set; }

        /// <summary>
        /// Your 10-character Team ID. You can find this under 'Membership' in the Apple Developer Portal.
        /// </summary>
        public string TeamId { get; set; }

        /// <summary>
        /// The bundle ID (app ID) of the application you wish to send notifications to.
        /// </summary>
        public string BundleId { get; set; }
    }
}
