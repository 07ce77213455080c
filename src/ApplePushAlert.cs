namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Represents the text of an Apple notification
    /// </summary>
    public class ApplePushAlert
    {
        public string Title { get; }
        public string Subtitle { get; }
        public string Body { get; }

        /// <summary>
        /// Creates an instance of the <see cref="ApplePushAlert"/> class.
        /// </summary>
        /// <param name="title">The notification's title.</param>
        /// <param name="body">The notification's body.</param>
        public ApplePushAlert(string title, string body)
        {
            Title = title;

            Body = body ?? throw new System.ArgumentNullException(nameof(body));
        }

        /// <summary>
        /// Creates an instance of the <see cref="ApplePushAlert"/> class.
        /// </summary>
        /// <param name="title">The notification's title.</param>
        /// <param name="subtitle">The notification's subtitle.</param>
        /// <param name="body">The notification's body.</param>
        public ApplePushAlert(string title, string subtitle, string body)
        {
            Title = title;
            Subtitle = subtitle;
            Body = body ?? throw new System.ArgumentNullException(nameof(body));
        }

    }
}
