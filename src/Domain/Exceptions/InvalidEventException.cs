/*
 * Signals an unknown event name, kept in the message and in Data under "Event".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidEventException : Exception
    {
        public InvalidEventException(string eventName) : base($"Invalid Event {eventName}")
        {
            Data.Add("Event", eventName);
        }
    }
}
