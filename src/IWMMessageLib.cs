using System.Collections.Generic;

namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Sends SMS, mail and notification messages now, or queues them in the message log
    /// </summary>
    public interface IWMMessageLib
    {
        bool SendMail(List<WMMessageInfo> wmMessageInfoList);
        bool SendSMS(List<WMMessageInfo> wmMessageInfoList);
        bool SendNotification(List<WMMessageInfo> wmMessageInfoList);
        bool SaveMessageLog(List<WMMessageInfo> wmMessageInfoList);
    }
}
