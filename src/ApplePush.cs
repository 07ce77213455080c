namespace Bralerio.AppServices.Messaging
{
    public enum ApplePushType
    {
        Alert
    }

    /// <summary>
    /// One notification for one device, sent by <see cref="ApnsClient"/>
    /// </summary>
    public class ApplePush
    {
        public ApplePushType Type { get; }
        public ApplePushAlert Alert { get; private set; }
        public string Token { get; private set; }

        public ApplePush(ApplePushType type)
        {
            Type = type;
        }

        public ApplePush AddAlert(string title, string body)
        {
            Alert = new ApplePushAlert(title, body);
            return this;
        }

        public ApplePush AddToken(string token)
        {
            Token = token;
            return this;
        }
    }
}
