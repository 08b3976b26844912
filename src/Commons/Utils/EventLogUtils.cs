using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System.Diagnostics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class EventLogUtils
    {
        /// <summary>
        /// Writes an entry of entryType to the Application event log under source, with the code as
        /// its event id and category as its category.
        /// </summary>
        public static void WriteEntryInEvents(string message, EventLogEntryType category, WindowsEventCodes code, string source, EventLogEntryType entryType)
        {
            using (var eventLog = new EventLog("Application") { Source = source })
            {
                eventLog.WriteEntry(message, entryType, (int)code, (short)category);
            }
        }
    }
}
