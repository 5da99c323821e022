/*
 * Checks event names, finds the handler registrations for an event instance, and lists event
 * descriptions and info.
 */
using System.Collections.Generic;

namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public interface IEventStore
    {
        bool IsValidEvent(string eventName);
        IEnumerable<EventStore.EventHandlerRegistration> GetRegistrationsForEvent(IEvent e);
        IEnumerable<EventDescription> GetEventDescriptions();
        IEnumerable<EventStore.EventInfo> GetEventInfo();
    }
}
