/*
 * Updates metadata values and existing resources of one non-deleted item for the current
 * principal, records a history entry, saves, and publishes an item-updated event listing old and
 * new values. ExecuteAsync loads the item with its type, metadata and resources, stamps Modified
 * and ModifiedBy, and creates the event header before the helpers run. UpdateMetadata and
 * UpdateResources then change the item and append before/after entries to that event. One
 * SaveChangesAsync persists all changes, and the event is published only after it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Events;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public class UpdateItem : IFeature<UpdateItem.Command, UpdateItem.Result>
    {
        private readonly GovernMetadataContainer _modelContainer;
        private readonly IEventInvoker _eventInvoker;
        private readonly IPrincipalManager _principalManager;

        public UpdateItem(GovernMetadataContainer modelContainer, IEventInvoker eventInvoker, IPrincipalManager principalManager)
        {
            _modelContainer = modelContainer;
            _eventInvoker = eventInvoker;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Eager loading is needed because CreateEvent and the update helpers read ItemType,
            // Metadata and Resources; soft-deleted items count as not found.
            var item = await _modelContainer.GM_Item
                .Include(x => x.ItemType)
                .Include(x => x.Metadata)
                .Include(x => x.Resources)
                .FirstOrDefaultAsync(x => x.Id == command.ItemId && !x.Deleted);

            if (item == null)
            {
                throw new ItemNotFoundException(command.ItemId);
            }

            // These stamps must be set before CreateEvent and AddItemHistory, which read them;
            // AddItemHistory takes .Value of both.
            item.Modified = DateTimeOffset.UtcNow;
            item.ModifiedBy = _principalManager.GetCurrentPrincipal().PrincipalID;

            // The event is created before any change is made, and the helpers fill its Metadata
            // and Resources lists as they go.
            var updatedEvent = CreateEvent(item);

            UpdateMetadata(command, item, updatedEvent);
            UpdateResources(command, item, updatedEvent);
            AddItemHistory(command, item);

            await _modelContainer.SaveChangesAsync();
            InvokeEvent(updatedEvent);
            return new Result
            {
                Id = item.Id
            };
        }

        private void UpdateMetadata(Command command, GM_Item item, ItemUpdatedEvent updatedEvent)
        {
            // An empty metadata list skips the definition query entirely; only the named fields
            // are touched, and all others keep their values.
            if (command.Metadata.Any())
            {
                var itemTypeMetadata = _modelContainer.GM_MetadataDefinition
                    .Where(x => x.ItemTypeMetadataDefinitionBindings
                        .Any(b => b.ItemTypeId == item.ItemTypeId) && !x.Deleted).ToList();

                foreach (var commandMetadata in command.Metadata)
                {
                    // Each named field must match a definition bound to the item's type;
                    // SingleOrDefault also throws if two bound definitions share the name.
                    var metadataDefinition = itemTypeMetadata
                        .SingleOrDefault(x => x.MetadataName == commandMetadata.InternalName);

                    if (metadataDefinition == null)
                    {
                        throw new MetadataDefinitionNotFoundException(commandMetadata.InternalName, item.ItemTypeId);
                    }

                    var metadata = item.Metadata.Where(x => x.MetadataName == commandMetadata.InternalName);

                    // OldValue is read from the first existing row for the field through the
                    // definition's schema, or is null when the item had no value.
                    var metadataUpdatedDto = new ItemUpdatedEvent.MetadataUpdateDto
                    {
                        InternalName = metadataDefinition.MetadataName,
                        OldValue = metadata.Any()
                            ? SchemaParser.Parse(metadataDefinition.Schema).GetValueObject(
                                MetadataValue.FromGM_Metadata(metadata.First()))
                            : null
                    };

                    // Existing rows for the field are deleted and a fresh one is added rather than
                    // edited in place. Unlike CreateItem, a null Value is passed to AddMetadata as
                    // it is, with no schema default substituted.
                    _modelContainer.GM_Metadata.RemoveRange(metadata);
                    item.AddMetadata(metadataDefinition, commandMetadata.Value);

                    // The query is rebuilt after the add, so NewValue reads the item's current
                    // rows for the field, or is null if none are found.
                    metadata = item.Metadata.Where(x => x.MetadataName == commandMetadata.InternalName);
                    metadataUpdatedDto.NewValue = metadata.Any()
                        ? SchemaParser.Parse(metadataDefinition.Schema).GetValueObject(
                            MetadataValue.FromGM_Metadata(metadata.First()))
                        : null;

                    updatedEvent.Metadata.Add(metadataUpdatedDto);
                }
            }
        }

        /// <summary>
        /// Resources can only be replaced, not added. The data is validated first, and then a
        /// resource with the same name must already exist on the item or the method throws.
        /// </summary>
        private static void UpdateResources(Command command, GM_Item item, ItemUpdatedEvent updatedEvent)
        {
            foreach (var commandResource in command.Resources)
            {
                var resourceData = ResourceData.GetResourceData(commandResource.Name, commandResource.Data);

                if (resourceData.IsValid())
                {
                    var resource = item.Resources.FirstOrDefault(x => x.Name == commandResource.Name);

                    if (resource == null)
                    {
                        throw new ResourceNotFoundException(commandResource.Name);
                    }

                    var resourceUpdated = new ItemUpdatedEvent.ResourceUpdatedDto
                    {
                        Name = resource.Name,
                        OldData = ResourceData.GetResourceData(resource.Name, resource.Data),
                        NewData = resourceData
                    };

                    updatedEvent.Resources.Add(resourceUpdated);

                    // The stored Data becomes the JSON serialization of the converted
                    // ResourceData, after the old data has been captured for the event.
                    resource.Data = JsonConvert.SerializeObject(resourceData);
                }
                else
                {
                    throw new InvalidResourceException(commandResource.Name);
                }
            }
        }

        /// <summary>
        /// Uses the Modified and ModifiedBy stamps set in ExecuteAsync as the entry's time and
        /// author. The serialized command omits ItemId because of its JsonIgnore attribute.
        /// </summary>
        private void AddItemHistory(Command command, GM_Item item)
        {
            item.ItemHistory.Add(new GM_ItemHistory
            {
                Comment = "Item updated: " + JsonConvert.SerializeObject(command),
                Created = item.Modified.Value,
                CreatedBy = item.ModifiedBy.Value
            });
        }

        private ItemUpdatedEvent CreateEvent(GM_Item item)
        {
            return new ItemUpdatedEvent
            {
                ItemId = item.Id,
                ItemType = new ItemUpdatedEvent.ItemTypeDto
                {
                    Id = item.ItemType.Id,
                    Name = item.ItemType.Name
                },
                Created = item.Created,
                CreatedBy = new Model.Model.Principal(_principalManager.GetPrincipalById(item.CreatedBy)),
                Modified = item.Modified,
                ModifiedBy = item.ModifiedBy != null ? new Model.Model.Principal(_principalManager.GetPrincipalById(item.ModifiedBy.Value)) : null
            };
        }

        private void InvokeEvent(ItemUpdatedEvent updatedEvent)
        {
            _eventInvoker.Invoke(updatedEvent);
        }

        /// <summary>
        /// The constructor defaults both lists to empty, so omitting either list updates nothing of
        /// that kind.
        /// </summary>
        public class Command: IFeatureCommand
        {
            public Command()
            {
                Metadata = new List<MetadataDto>();
                Resources = new List<ResourceDto>();
            }

            /// <summary>
            /// Because of JsonIgnore, it is neither read from nor written to JSON and must be
            /// assigned directly.
            /// </summary>
            [JsonIgnore]
            public int ItemId { get; set; }

            public IEnumerable<MetadataDto> Metadata { get; set; } 

            public IEnumerable<ResourceDto> Resources { get; set; }

            public class MetadataDto
            {
                public string InternalName { get; set; }

                public object Value { get; set; }
            }

            public class ResourceDto
            {
                public string Name { get; set; }

                public object Data { get; set; }
            }
        }

        public class Result: IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
