/*
 * Creates an item of a given item type for the current principal, fills in its metadata and
 * resources, records a history entry, saves it, and then publishes an item-created event.
 * ExecuteAsync drives the sequence. The item is added to the context first, the Add helpers change
 * it in memory, and one SaveChangesAsync persists everything, so an exception from any helper
 * leaves nothing saved by this call. The event is built only after saving, from the item and its
 * navigation data rather than from the command. The result carries only the new item's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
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
    public class CreateItem : IFeature<CreateItem.Command, CreateItem.Result>
    {
        private readonly GovernMetadataContainer _modelContainer;
        private readonly IEventInvoker _eventInvoker;
        private readonly IPrincipalManager _principalManager;

        public CreateItem(GovernMetadataContainer modelContainer, IEventInvoker eventInvoker, IPrincipalManager principalManager)
        {
            _modelContainer = modelContainer;
            _eventInvoker = eventInvoker;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Find looks up by primary key, so an unknown type id stops the command before
            // anything is added to the context.
            var itemType = _modelContainer.GM_ItemType.Find(command.ItemTypeId);

            if (itemType == null)
            {
                throw new ItemTypeNotFoundException(command.ItemTypeId);
            }

            var principal = _principalManager.GetCurrentPrincipal();

            // The item is attached to the context here, before metadata and resources are added,
            // so the later changes are tracked and saved together with it.
            var item = _modelContainer.GM_Item.Add(GM_Item.Create(itemType, principal.PrincipalID));

            AddMetadata(command, item);
            AddResources(command, item);
            // The history entry copies Created and CreatedBy from the item, so it must run after
            // the item has been created; all three helpers run before the save.
            AddItemHistory(command, item);

            // Saving comes before the event, so the event and the result read the Id of the
            // persisted item; if saving throws, no event is published.
            await _modelContainer.SaveChangesAsync();
            InvokeEvent(item);

            return new Result()
            {
                Id = item.Id
            };
        }

        private void AddMetadata(Command command, GM_Item item)
        {
            // Only definitions bound to this item type and not flagged deleted are considered;
            // ToList runs the query once before the loop.
            var itemTypeMetadata = _modelContainer.GM_MetadataDefinition
                .Where(x => x.ItemTypeMetadataDefinitionBindings
                    .Any(b => b.ItemTypeId == command.ItemTypeId) && !x.Deleted).ToList();

            // The loop walks definitions rather than the command. Command metadata whose
            // InternalName matches no definition is ignored, and each bound definition receives
            // exactly one value.
            foreach (var definition in itemTypeMetadata)
            {
                // The match is exact string equality; the query is deferred and is re-enumerated
                // by each Count and Single call below.
                var metaDataCommandList = command.Metadata.Where(x => x.InternalName == definition.MetadataName);

                // Two entries with the same InternalName are rejected rather than one being
                // picked.
                if (metaDataCommandList.Count() > 1)
                {
                    throw new MultipleMetadataException(definition.MetadataName);
                }

                // A missing entry and an entry with a null Value both fall back to the default
                // from the definition's schema; e.g. omitting a field bound to the type stores its
                // schema default.
                if (metaDataCommandList.Count() == 0)
                {
                    var schema = SchemaParser.Parse(definition.Schema);
                    item.AddMetadata(definition, schema.GetDefaultValue());
                }
                else
                {
                    if (metaDataCommandList.Single().Value == null)
                    {
                        var schema = SchemaParser.Parse(definition.Schema);
                        item.AddMetadata(definition, schema.GetDefaultValue());
                    }
                    else
                    {
                        item.AddMetadata(definition, metaDataCommandList.Single().Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each resource is converted through ResourceData.GetResourceData and must pass IsValid.
        /// The first invalid one throws, and because nothing has been saved yet, the whole creation
        /// is abandoned.
        /// </summary>
        private static void AddResources(Command command, GM_Item item)
        {
            foreach (var resource in command.Resources)
            {
                var resourceData = ResourceData.GetResourceData(resource.Name, resource.Data);

                if (resourceData.IsValid())
                {
                    item.AddResource(resource.Name, resourceData);
                }
                else
                {
                    throw new InvalidResourceException(resource.Name);
                }
            }
        }

        /// <summary>
        /// Stores the whole command, serialized as JSON, in the history comment, with the item's
        /// own creation time and creator.
        /// </summary>
        private void AddItemHistory(Command command, GM_Item item)
        {
            item.ItemHistory.Add(new GM_ItemHistory {
                Comment = "Item created: " + JsonConvert.SerializeObject(command),
                Created = item.Created,
                CreatedBy = item.CreatedBy
            });
        }

        /// <summary>
        /// Metadata and Resources are deferred Select projections, so schema parsing and resource
        /// conversion run when the event is enumerated, not here. ModifiedBy is mapped only when
        /// set and is otherwise null.
        /// </summary>
        private void InvokeEvent(GM_Item item)
        {
            var itemCreated = new ItemCreatedEvent
            {
                ItemId = item.Id,
                ItemType = new ItemCreatedEvent.ItemTypeDto
                {
                    Id = item.ItemType.Id,
                    Name = item.ItemType.Name
                },
                Metadata = item.Metadata.Select(x => new MetadataDto
                {
                    InternalName = x.MetadataName,
                    Value = SchemaParser.Parse(x.MetadataDefinition.Schema).GetValueObject(MetadataValue.FromGM_Metadata(x))
                }),
                Resources = item.Resources.Select(x => new ResourceDto
                {
                    Name = x.Name,
                    Data = ResourceData.GetResourceData(x.Name, x.Data)
                }),
                Created = item.Created,
                CreatedBy = new Model.Model.Principal(_principalManager.GetPrincipalById(item.CreatedBy)),
                Modified = item.Modified,
                ModifiedBy = item.ModifiedBy != null ? new Model.Model.Principal(_principalManager.GetPrincipalById(item.ModifiedBy.Value)) : null
            };

            _eventInvoker.Invoke(itemCreated);
        }

        /// <summary>
        /// The constructor supplies empty lists, so a command with no metadata or resources can be
        /// enumerated without null checks.
        /// </summary>
        public class Command : IFeatureCommand
        {
            public Command()
            {
                Metadata = new List<MetadataDto>();
                Resources = new List<ResourceDto>();
            }

            public int ItemTypeId { get; set; }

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

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
