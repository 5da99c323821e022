/*
 * Binds an existing metadata definition to an item type by adding a new
 * GM_ItemTypeMetadataDefinitionBinding. It loads the item type with its bindings and each
 * binding's definition. It then rejects, in this order, a missing item type, a definition that is
 * already bound, and an unknown definition id. After that it queues a change log entry and the new
 * binding, and saves them together.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Metadatadefinitions
{
    public class AddMetadataDefinition : IFeature<AddMetadataDefinition.Command, AddMetadataDefinition.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public AddMetadataDefinition(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // The duplicate check below reads MetadataDefinition.Id through each binding, so each
            // binding's definition must be loaded along with the bindings.
            var itemType = await _container.GM_ItemType
                .Include(x => x.MetadataDefinitionBindings)
                .Include(x => x.MetadataDefinitionBindings.Select(b => b.MetadataDefinition))
                .FirstOrDefaultAsync(x => x.Id == command.ItemTypeId);

            if (itemType == null)
            {
                throw new ItemTypeNotFoundException(command.ItemTypeId);
            }
            // This runs in memory over the loaded bindings, so the same definition can't be bound
            // to one item type twice.
            if (itemType.MetadataDefinitionBindings.Any(x => x.MetadataDefinition.Id == command.MetadataId))
            {
                throw new MetadataDefinitionAlreadyAddedToItemTypeException(command.MetadataId);
            }
            // FindAsync looks up the definition by its key; null means no definition has this id.
            var metadataDefinition = await _container.GM_MetadataDefinition.FindAsync(command.MetadataId);
            if (metadataDefinition == null)
            {
                throw new MetadataDefinitionNotFoundException(command.MetadataId);
            }

            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"Added Metadata '{metadataDefinition.MetadataName}' with id '{metadataDefinition.Id}' to itemtype '{itemType.Name}' with id '{itemType.Id}'"
            });

            // The binding sets both navigation properties. Adding it to the tracked item type's
            // collection is enough for it to be inserted on save, with no separate Add on the
            // binding set.
            var metadataBinding = new GM_ItemTypeMetadataDefinitionBinding
            {
                ItemType = itemType,
                MetadataDefinition = metadataDefinition
            };
            itemType.MetadataDefinitionBindings.Add(metadataBinding);

            await _container.SaveChangesAsync();

            return new Result
            {
            };
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// ItemTypeId is ignored by JSON, so only MetadataId comes from a request body and the
            /// caller sets ItemTypeId.
            /// </summary>
            [JsonIgnore]
            public int ItemTypeId { get; set; }
            public int MetadataId { get; set; }
        }

        public class Result : IFeatureResult
        { }
    }
}
