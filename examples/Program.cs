/*
 * Calls WMMessageLibDAL as the web application does, with a session set up by the service's start.
 *   MessagingExample sms NUMBERS TEXT                  send SMS now (numbers comma-separated)
 *   MessagingExample mail ADDRESS TEXT [SERVERTYPE]    send a mail now (server type 0, 1 or 2)
 *   MessagingExample notification TOKEN TEXT           push now (64 hex digits: iOS, else Android)
 *   MessagingExample queue ADDRESS TEXT [S|M|N]        queue for the service (default M, mail)
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bralerio.AppServices.Messaging;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: MessagingExample sms|mail|notification|queue RECIPIENT TEXT [SERVERTYPE|TYPE]");
            return 2;
        }
        WMWinServiceStart.SetUpContext(AppDomain.CurrentDomain.BaseDirectory);

        string kind = args[0], recipient = args[1], text = args[2];
        bool iOS = Regex.IsMatch(recipient, "^[0-9a-fA-F]{64}$");
        var message = new WMMessageInfo
        {
            To = kind == "notification" && iOS ? null : recipient,
            ToIOS = kind == "notification" && iOS ? recipient : null,
            MobiNo = recipient,
            Subject = "Message from the example",
            Message = text,
            MessageSource = "Example",
            MessageType = kind == "queue" && args.Length > 3 ? args[3] : "M",
            EmailServerType = kind == "mail" && args.Length > 3 ? Convert.ToInt32(args[3]) : 0
        };
        var messages = new List<WMMessageInfo> { message };
        var messageLib = new WMMessageLibDAL();

        bool result;
        switch (kind)
        {
            case "sms": result = messageLib.SendSMS(messages); break;
            case "mail": result = messageLib.SendMail(messages); break;
            case "notification": result = messageLib.SendNotification(messages); break;
            case "queue": result = messageLib.SaveMessageLog(messages); break;
            default: Console.WriteLine("unknown kind " + kind); return 2;
        }
        Console.WriteLine(kind + " returned " + result + ", StatusResponse: " + messageLib.StatusResponse);
        return 0;
    }
}
