/*
 * Creates an event registration under an existing item type. ExecuteAsync loads the item type by
 * id and checks the event name against the event store. It then queues an admin change log entry,
 * turns the free-form configuration into a validated EventBaseConfiguration, and attaches the new
 * registration to the item type. A single SaveChangesAsync commits the log entry and the
 * registration together, so nothing from this call is written if any earlier check or Validate
 * throws.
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
    public class CreateEventRegistration : IFeature<CreateEventRegistration.Command, CreateEventRegistration.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;
        private IEventStore _eventStore;

        public CreateEventRegistration(GovernMetadataContainer container,
                                       IPrincipalManager principalManager,
                                       IEventStore eventStore)
        {
            _container = container;
            _principalManager = principalManager;
            _eventStore = eventStore;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            GM_ItemType itemType = await _container.GM_ItemType.FindAsync(command.ItemTypeId);

            if (itemType == null)
                throw new ItemTypeNotFoundException(command.ItemTypeId);

            // An unknown event name is rejected before any entity is added to the container.
            if (!_eventStore.IsValidEvent(command.EventName))
                throw new InvalidEventException(command.EventName);

            // The whole command is serialized into the comment, but ItemTypeId is JsonIgnore'd, so
            // the item type's id and name are written in front of the JSON instead.
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"Eventregistration created: ItemType {itemType.Id}-{itemType.Name} {JsonConvert.SerializeObject(command)}",
            });

            // Configuration arrives as an untyped object, so it is serialized back to JSON text
            // and handed to Parse; Validate runs before the registration is built, so invalid
            // settings never reach the entity.
            EventBaseConfiguration config = EventBaseConfiguration.Parse(JsonConvert.SerializeObject(command.Configuration));
            config.Validate();

            GM_EventRegistration eventRegistration = new GM_EventRegistration
            {
                Name = command.Name ?? string.Empty,
                Enabled = command.Enabled,
                EventName = command.EventName,
                Configuration = JsonConvert.SerializeObject(config)
            };

            // Adding through the item type's navigation collection links the registration to that
            // item type without setting a foreign key by hand.
            itemType.EventRegistrations.Add(eventRegistration);

            await _container.SaveChangesAsync();

            // The Id is read after the save, which is when it is filled in.
            return new Result
            {
                Id = eventRegistration.Id
            };
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// JsonIgnore keeps this id out of JSON reading and writing, so callers must set it
            /// separately and it stays out of the change log text.
            /// </summary>
            [JsonIgnore]
            public int ItemTypeId { get; set; }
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
