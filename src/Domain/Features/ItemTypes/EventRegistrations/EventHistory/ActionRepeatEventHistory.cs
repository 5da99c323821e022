/*
 * Replays a recorded event. It checks that the registration belongs to the given item type and
 * that the history entry belongs to that registration. It then finds the event type registered
 * under the registration's event name and deserializes the stored EventData into that type. The
 * result is passed to the event invoker. Only a query container is used and nothing is saved.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.EventHistory
{
    public class ActionRepeatEventHistory : IFeature<ActionRepeatEventHistory.Command, ActionRepeatEventHistory.Result>
    {
        private GovernMetadataQueryContainer _container;
        private IEventInvoker _eventInvoker;
        private IEventStore _eventStore;

        public ActionRepeatEventHistory(GovernMetadataQueryContainer container,
                                        IEventInvoker eventInvoker,
                                        IEventStore eventStore)
        {
            _container = container;
            _eventInvoker = eventInvoker;
            _eventStore = eventStore;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Matching on both ids means a registration id under a different item type is reported
            // as not found.
            var registration = await _container.GM_EventRegistration.FirstOrDefaultAsync(x => x.Id == command.EventRegistrationId && x.ItemTypeId == command.ItemTypeId);

            if (registration == null)
                throw new EventRegistrationNotFoundException(command.EventRegistrationId);

            // The history entry must belong to this registration, so a history id from another
            // registration also throws.
            var history = await _container.GM_EventHistory.FirstOrDefaultAsync(x => x.EventRegistrationId == command.EventRegistrationId && x.Id == command.EventHistoryId);

            if (history == null)
                throw new EventHistoryNotFoundException(command.EventHistoryId);

            // The first event info whose EventName matches wins; if none matches, the
            // null-conditional gives null and InvalidEventException follows.
            Type eventType = _eventStore.GetEventInfo().FirstOrDefault(x => x.EventName == registration.EventName)?.EventType;

            if (eventType == null)
                throw new InvalidEventException(registration.EventName);

            // Deserializing with the runtime event type restores the concrete event class instead
            // of a generic JSON object.
            IEvent e = JsonConvert.DeserializeObject(history.EventData, eventType) as IEvent;

            _eventInvoker.Invoke(e);

            return new Result();
        }

        public class Command : IFeatureCommand
        {
            public int EventRegistrationId { get; set; }
            public int ItemTypeId { get; set; }
            public int EventHistoryId { get; set; }
        }

        public class Result : IFeatureResult
        {
        }
    }
}
