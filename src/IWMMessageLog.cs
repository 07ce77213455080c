using System.Collections.Generic;

namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Stores, updates and lists the entries of the message log
    /// </summary>
    public interface IWMMessageLog
    {
        int SaveLog(WMMessageLogInfo wmMessageLogInfo);
        void UpdateLog(WMMessageLogInfo wmMessageLogInfo);
        List<WMMessageLogInfo> GetMessageLog(string messageType);
    }
}
