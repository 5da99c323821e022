/*
 * Keeps process-wide static lists of event types and handler types, both filled by scanning an
 * assembly with RegisterAllInAssembly, which must run before any lookup. Handlers are keyed by the
 * full name of the type argument of their IEventHandler`1 interface, while events are keyed by
 * their short type name. EventInvoker uses GetRegistrationsForEvent to find the handlers for a
 * raised event, and GetEventDescriptions builds one example per event type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public class EventStore : IEventStore
    {
        public class EventHandlerRegistration
        {
            public string EventName { get; set; }
            public Type EventHandlerType { get; set; }
        }

        public class EventInfo
        {
            public string EventName { get; set; }
            public Type EventType { get; set; }
        }

        private static List<EventInfo> _eventInfos = new List<EventInfo>();

        public bool IsValidEvent(string eventName)
        {
            return _eventInfos.Any(x => x.EventName == eventName);
        }

        private static List<EventHandlerRegistration> _eventHandlerRegistrations = new List<EventHandlerRegistration>();

        public static void RegisterAllInAssembly(Type assemblyWithTypeIn = null)
        {
            RegisterAllInAssembly(Assembly.GetAssembly(assemblyWithTypeIn));
        }

        public static void RegisterAllInAssembly(Assembly assembly)
        {
            // Each call replaces both lists rather than adding to them, so only the assembly
            // registered last is kept.
            _eventHandlerRegistrations = assembly.GetTypes()
            .Where(x => x.GetInterface("IEventHandler`1") != null)
            .Select(x => new EventHandlerRegistration {
                    EventHandlerType = x,
                    EventName = x.GetInterface("IEventHandler`1").GetGenericArguments().First().FullName
                })
                .ToList();

            _eventInfos = assembly.GetTypes()
            .Where(x => x.GetInterface("IEvent") != null)
            .Select(x => new EventInfo
            {
                EventName = x.Name,
                EventType = x
            }).ToList();
        }

        public IEnumerable<EventHandlerRegistration> GetRegistrationsForEvent(IEvent e)
        {
            // A handler matches when its event name equals the event's full type name, or when its
            // registered type's full name ends in ".IEvent", which makes such handlers receive
            // every event.
            return _eventHandlerRegistrations.Where(x => x.EventName == e.GetType().FullName || x.EventName.EndsWith(".IEvent"));
        }

        public IEnumerable<EventInfo> GetEventInfo()
        {
            return _eventInfos;
        }

        public IEnumerable<EventDescription> GetEventDescriptions()
        {
            var eventDescriptions = new List<EventDescription>();
            foreach (var eventType in _eventInfos.Select(x => x.EventType))
            {
                // Every event type needs a public parameterless constructor, since each one is
                // created only to read its SchemaExample.
                var exampleInstance = Activator.CreateInstance(eventType) as IEvent;

                eventDescriptions.Add(new EventDescription {
                    EventName = eventType.Name,
                    SchemaExample = exampleInstance.SchemaExample
                });
            }
            return eventDescriptions;
        }
    }
}
