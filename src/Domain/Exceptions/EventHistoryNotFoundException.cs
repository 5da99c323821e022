/*
 * Raised when an event history entry is missing; the requested id is kept in Data under
 * "HistoryId".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class EventHistoryNotFoundException : Exception
    {
        public EventHistoryNotFoundException(int historyId) : base("EventHistory not found")
        {
            Data.Add("HistoryId", historyId);
        }
    }
}
