/*
 * Deletes an item type together with its metadata definition bindings and event registrations, and
 * refuses when any item still uses it. The item type is loaded with both child collections, so
 * they can be removed explicitly before the parent. A change log entry holding the serialized item
 * type is queued first, and the log and every removal are then written by one SaveChangesAsync.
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

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes
{
    public class DeleteItemType : IFeature<DeleteItemType.Command, DeleteItemType.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public DeleteItemType(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            var itemType = await _container.GM_ItemType
                .Include(x => x.EventRegistrations)
                .Include(x => x.MetadataDefinitionBindings)
                .FirstOrDefaultAsync(x => x.Id == command.Id);
            if (itemType == null)
            {
                throw new ItemTypeNotFoundException(command.Id);
            }
            // The check queries GM_Item directly instead of a loaded collection, so it sees every
            // stored item. Any item with this ItemTypeId stops the delete before anything is
            // queued.
            if (await _container.GM_Item.AnyAsync(x => x.ItemTypeId == itemType.Id))
            {
                throw new ItemTypeInUseException(itemType.Name, itemType.Items.Count);
            }

            // The item type is serialized here, before any removal, so the log captures it as it
            // was loaded.
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = "ItemType deleted: " + JsonConvert.SerializeObject(itemType)
            });

            // ToList copies each collection before the loop, because removing an entity from the
            // context can also change the navigation collection being looped over.
            foreach (var md in itemType.MetadataDefinitionBindings.ToList())
            {
                _container.GM_ItemTypeMetadataDefinitionBinding.Remove(md);
            }
            foreach (var evt in itemType.EventRegistrations.ToList())
            {
                _container.GM_EventRegistration.Remove(evt);
            }

            _container.GM_ItemType.Remove(itemType);

            await _container.SaveChangesAsync();

            return new Result();
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// Id is ignored by JSON, so it is never read from a request body and the caller must
            /// set it.
            /// </summary>
            [JsonIgnore]
            public int Id { get; set; }
        }

        public class Result : IFeatureResult
        { }
    }
}
