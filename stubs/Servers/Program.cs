/*
 * Stand-ins, on 127.0.0.1, for the outside services the library sends to. Each answer is worked out
 * from the request, and each request is printed with its answer.
 *   SMS gateway  GET /sms/send?username&password&sender&to&text -> MessageSent GUID="<new guid>",
 *                or an error line; GET /sms/balance?username&password -> Limit='<n>',Used='<sent>'
 *   FCM          POST /fcm/send, Authorization: key=<key>, {"to":..,"notification":{"body":..}}
 *   mail API     POST /falconapi/web.send.rest, a form with api_key, from, recipients, subject, content,
 *                and files[NAME] fields holding base64
 *   APNs         POST /3/device/<token>: the bearer JWT's ES256 signature checked against the .p8 key,
 *                the apns-topic header and the token (64 hex digits); 200 with an apns-id, else
 *                400/403 {"reason":..}
 * Usage: StubServers PORT P8KEYFILE [SMSUSER SMSPASSWORD SMSLIMIT]
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

int port = int.Parse(args[0]);
ECDsa apnsKey = ECDsa.Create();
apnsKey.ImportFromPem(File.ReadAllText(args[1]));
string smsUser = args.Length > 2 ? args[2] : "wmgateway";
string smsPassword = args.Length > 3 ? args[3] : "wmgateway-pass";
int smsLimit = args.Length > 4 ? int.Parse(args[4]) : 500;
int smsSent = 0;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"stand-ins listening on 127.0.0.1:{port}");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerRequest request = context.Request;
    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
    (int status, string answer) = request.Url.AbsolutePath switch
    {
        "/sms/send" => SendSms(request.QueryString),
        "/sms/balance" => request.QueryString["username"] == smsUser && request.QueryString["password"] == smsPassword
            ? (200, $"Limit='{smsLimit}',Used='{smsSent}'") : (200, "Error: invalid account"),
        "/fcm/send" => Fcm(request.Headers["Authorization"], body),
        "/falconapi/web.send.rest" => MailApi(HttpUtility.ParseQueryString(body)),
        var path when path.StartsWith("/3/device/") => Apns(path.Substring("/3/device/".Length), request.Headers, body),
        _ => (404, "not found")
    };
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} {body}\n  -> {status} {answer}");
    byte[] bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.StatusCode = status;
    if (status == 200 && request.Url.AbsolutePath.StartsWith("/3/device/"))
        context.Response.Headers["apns-id"] = answer;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, string) SendSms(System.Collections.Specialized.NameValueCollection query)
{
    if (query["username"] != smsUser || query["password"] != smsPassword)
        return (200, "Error: invalid user name or password");
    if (string.IsNullOrWhiteSpace(query["to"]) || string.IsNullOrWhiteSpace(query["text"]))
        return (200, "Error: number and text are required");
    smsSent++;
    return (200, $"MessageSent GUID=\"{Guid.NewGuid()}\"");
}

(int, string) Fcm(string authorization, string body)
{
    if (authorization == null || !authorization.StartsWith("key=") || authorization.Length == 4)
        return (401, "Unauthorized");
    using JsonDocument json = JsonDocument.Parse(body);
    long multicastId = Random.Shared.NextInt64(1, long.MaxValue);
    if (!json.RootElement.TryGetProperty("to", out JsonElement to) || string.IsNullOrEmpty(to.GetString()))
        return (200, $"{{\"multicast_id\":{multicastId},\"success\":0,\"failure\":1,\"results\":[{{\"error\":\"MissingRegistration\"}}]}}");
    return (200, $"{{\"multicast_id\":{multicastId},\"success\":1,\"failure\":0,\"results\":[{{\"message_id\":\"0:{Guid.NewGuid():N}\"}}]}}");
}

(int, string) MailApi(System.Collections.Specialized.NameValueCollection form)
{
    string missing = new[] { "api_key", "from", "recipients", "subject", "content" }.FirstOrDefault(k => string.IsNullOrEmpty(form[k]));
    if (missing != null)
        return (200, $"{{\"status\":\"ERROR\",\"message\":\"{missing} is missing\"}}");
    string badFile = form.AllKeys.FirstOrDefault(k => k != null && k.StartsWith("files[") && !Regex.IsMatch(form[k], "^[A-Za-z0-9+/]*={0,2}$"));
    if (badFile != null)
        return (200, $"{{\"status\":\"ERROR\",\"message\":\"{badFile} is not base64\"}}");
    return (200, $"{{\"status\":\"success\",\"message_id\":\"{Guid.NewGuid():N}\",\"recipients\":\"{form["recipients"]}\"}}");
}

(int, string) Apns(string token, System.Collections.Specialized.NameValueCollection headers, string body)
{
    string jwt = headers["authorization"]?.StartsWith("bearer ") == true ? headers["authorization"].Substring(7) : null;
    if (jwt == null)
        return (403, "{\"reason\":\"MissingProviderToken\"}");
    string[] parts = jwt.Split('.');
    if (parts.Length != 3 || !apnsKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256))
        return (403, "{\"reason\":\"InvalidProviderToken\"}");
    if (string.IsNullOrEmpty(headers["apns-topic"]))
        return (400, "{\"reason\":\"MissingTopic\"}");
    if (!Regex.IsMatch(token, "^[0-9a-fA-F]{64}$"))
        return (400, "{\"reason\":\"BadDeviceToken\"}");
    if (string.IsNullOrWhiteSpace(body))
        return (400, "{\"reason\":\"PayloadEmpty\"}");
    return (200, Guid.NewGuid().ToString().ToUpperInvariant());
}

static byte[] FromBase64Url(string text)
{
    try
    {
        string padded = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(padded + new string('=', (4 - padded.Length % 4) % 4));
    }
    catch (FormatException)
    {
        return Array.Empty<byte>();
    }
}
