/*
 * Updates an existing event registration in place. It follows the same steps as creation: find by
 * id, check the event name, queue an admin change log entry, parse and validate the configuration,
 * and overwrite the fields. A single SaveChangesAsync then commits it all. The registration keeps
 * its item type, because the command carries no item type id.
 */
using GovernMetadata.BLL.V1.Domain.Events.Configurations;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations
{
    public class UpdateEventRegistration : IFeature<UpdateEventRegistration.Command, UpdateEventRegistration.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;
        private IEventStore _eventStore;

        public UpdateEventRegistration(GovernMetadataContainer container, IPrincipalManager principalManager, IEventStore eventStore)
        {
            _container = container;
            _principalManager = principalManager;
            _eventStore = eventStore;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // FindAsync returns a tracked entity, so assigning its properties below is enough for
            // the save to write them.
            GM_EventRegistration eventRegistration = await _container.GM_EventRegistration.FindAsync(command.Id);

            if (eventRegistration == null)
                throw new EventRegistrationNotFoundException(command.Id);

            if (!_eventStore.IsValidEvent(command.EventName))
                throw new InvalidEventException(command.EventName);

            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"Eventregistration updated: Id {eventRegistration.Id} {JsonConvert.SerializeObject(command)}",
            });

            // This is the same parse-then-validate step as creation; a Validate failure leaves the
            // entity unchanged and skips the save.
            EventBaseConfiguration config = EventBaseConfiguration.Parse(JsonConvert.SerializeObject(command.Configuration));
            config.Validate();

            // All four fields are replaced, not merged: a null Name becomes an empty string, and
            // the whole configuration is swapped for the newly parsed one.
            eventRegistration.Name = command.Name ?? string.Empty;
            eventRegistration.Enabled = command.Enabled;
            eventRegistration.EventName = command.EventName;
            eventRegistration.Configuration = JsonConvert.SerializeObject(config);

            await _container.SaveChangesAsync();

            return new Result
            {
                Id = eventRegistration.Id
            };
        }

        public class Command : IFeatureCommand
        {
            [JsonIgnore]
            public int Id { get; set; }
            public string Name { get; set; }
            public bool Enabled { get; set; }
            public string EventName { get; set; }
            public object Configuration { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
