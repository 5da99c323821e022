/*
 * Moves one metadata binding of an item type to a new position in the item type's order. After the
 * usual load and existence checks and a change log entry, it first renumbers all bindings 0 to n-1
 * by current SortOrder, then by Id. It then shifts the bindings between the old and new positions
 * by one place, so the moved binding ends up at command.SortOrder. All SortOrder changes are
 * written by one SaveChangesAsync.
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
    public class UpdateMetadataBinding : IFeature<UpdateMetadataBinding.Command, UpdateMetadataBinding.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public UpdateMetadataBinding(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            var itemType = await _container.GM_ItemType
                .Include(x => x.MetadataDefinitionBindings)
                .Include(x => x.MetadataDefinitionBindings.Select(b => b.MetadataDefinition))
                .FirstOrDefaultAsync(x => x.Id == command.ItemTypeId);

            if (itemType == null)
            {
                throw new ItemTypeNotFoundException(command.ItemTypeId);
            }
            var metadata = itemType.MetadataDefinitionBindings.FirstOrDefault(x => x.MetadataDefinition.Id == command.MetadataId);
            if (metadata == null)
            {
                throw new MetadataDefinitionNotFoundException(command.MetadataId);
            }

            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"Updated Metadata '{metadata.MetadataDefinition.MetadataName}' with id '{metadata.MetadataDefinition.Id}' from itemtype '{itemType.Name}' with id '{itemType.Id}'"
            });

            // Sorting by SortOrder and then by Id gives a fixed order even when several bindings
            // share a value, and the loop sets each SortOrder to its index. For example, 0, 2, 2,
            // 5 becomes 0, 1, 2, 3.
            var bindings = itemType.MetadataDefinitionBindings.OrderBy(x => x.SortOrder).ThenBy(x => x.Id).ToList();
            for (int i = 0; i < itemType.MetadataDefinitionBindings.Count; i++)
            {
                var mb = bindings[i];
                if (mb.SortOrder != i)
                {
                    mb.SortOrder = i;
                }
            }

            // metadata is one of the objects in bindings, so after renumbering its SortOrder is
            // its index, and this check uses that new position.
            if (metadata.SortOrder != command.SortOrder) //only update if new value
            {
                if (metadata.SortOrder < command.SortOrder)
                {
                    // When moving to a higher position, each binding from the target back to just
                    // after the old place moves up one place. For example, with A0 B1 C2 D3 and A
                    // moved to 2, C becomes 1 and B becomes 0, then A is set to 2, giving B0 C1 A2
                    // D3.
                    for (int i = command.SortOrder; i > metadata.SortOrder; i--)
                    {
                        bindings[i].SortOrder = i - 1;
                    }
                }
                else if (metadata.SortOrder > command.SortOrder)
                {
                    // When moving to a lower position, each binding from the target up to just
                    // before the old place moves down one place. For example, with A0 B1 C2 D3 and
                    // D moved to 1, B becomes 2 and C becomes 3, then D is set to 1, giving A0 D1
                    // B2 C3.
                    for (int i = command.SortOrder; i < metadata.SortOrder; i++)
                    {
                        bindings[i].SortOrder = i + 1;
                    }
                }
                metadata.SortOrder = command.SortOrder;
            }

            await _container.SaveChangesAsync();

            return new Result
            {
            };
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// Both ids are ignored by JSON, so only SortOrder is read from a request body. It is
            /// used as a zero-based index into the renumbered bindings.
            /// </summary>
            [JsonIgnore]
            public int ItemTypeId { get; set; }
            [JsonIgnore]
            public int MetadataId { get; set; }
            public int SortOrder { get; set; }
        }

        public class Result : IFeatureResult
        { }
    }
}
