/*
 * Wraps an object as HTTP content by serializing it with Json.NET default settings; every
 * constructor sends the text with the application/json media type, and only the object constructor
 * is public.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace Bralerio.AppServices.Messaging
{
    public class JsonContent : StringContent
    {
        private const string JsonMediaType = "application/json";

        public JsonContent(object obj)
            : this(JsonConvert.SerializeObject(obj))
        {
        }

        private JsonContent(string content)
            : base(content, System.Text.Encoding.UTF8, JsonMediaType)
        {
        }

        private JsonContent(string content, System.Text.Encoding encoding)
            : base(content, encoding, JsonMediaType)
        {
        }

        private JsonContent(string content, System.Text.Encoding encoding, string mediaType)
            : base(content, encoding, JsonMediaType)
        {
        }
    }
}
