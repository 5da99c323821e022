/*
 * Soft-deletes an item and announces it. A non-deleted item is loaded with its type, metadata and
 * definitions, and resources. The item is flagged deleted, stamped with the current time and
 * principal, and given a history entry. An ItemDeletedEvent snapshot is built, the changes are
 * saved, and only after a successful save is the event invoked.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.BLL.V1.Domain.Features.Items.Events;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Model;
using GovernMetadata.Model.Resources;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Objects;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public class DeleteItem : IFeature<DeleteItem.Command, DeleteItem.Result>
    {
        private GovernMetadataContainer _modelContainer;
        private IEventInvoker _eventInvoker;
        private IPrincipalManager _principalManager;

        public DeleteItem(GovernMetadataContainer modelContainer, 
                          IEventInvoker eventInvoker,
                          IPrincipalManager principalManager
            )
        {
            _modelContainer = modelContainer;
            _eventInvoker = eventInvoker;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // The string include reaches the nested MetadataDefinition, which the event needs for
            // schema parsing; the Deleted filter means an item that is already deleted raises
            // ItemNotFoundException.
            GM_Item item = await  _modelContainer.GM_Item
                .Include(x => x.ItemType)
                .Include(x => x.Metadata)
                    .Include("Metadata.MetadataDefinition")
                .Include(x => x.Resources)
                .Where(x => x.Id == command.ItemId && !x.Deleted).FirstOrDefaultAsync();

            if (item == null)
                throw new ItemNotFoundException(command.ItemId);

            // The row is kept and only flagged; no entity is removed.
            item.Deleted = true;
            item.Modified = DateTimeOffset.UtcNow;
            // Modified and ModifiedBy must be set before AddItemHistory, because it reads both
            // through .Value.
            item.ModifiedBy = _principalManager.GetCurrentPrincipal().PrincipalID;

            AddItemHistory(item);

            // The Metadata and Resources Selects are lazy and run when the event is enumerated,
            // while the two principal lookups run right here.
            var deletedEvent = new ItemDeletedEvent
            {
                ItemId = item.Id,
                ItemType = new ItemDeletedEvent.ItemTypeDto { Id = item.ItemType.Id, Name = item.ItemType.Name },
                Metadata = item.Metadata.Select(x => new MetadataDto { InternalName = x.MetadataName, Value = SchemaParser.Parse(x.MetadataDefinition.Schema).GetValueObject(MetadataValue.FromGM_Metadata(x)) }),
                Resources = item.Resources.Select(x => new ResourceDto { Name = x.Name, Data = ResourceData.GetResourceData(x.Name, x.Data) }),
                Created = item.Created,
                CreatedBy = new Principal(_principalManager.GetPrincipalById(item.CreatedBy)),
                Modified = item.Modified,
                ModifiedBy = item.ModifiedBy.HasValue ? new Principal(_principalManager.GetPrincipalById(item.ModifiedBy.Value)) : null
            };

            await _modelContainer.SaveChangesAsync();

            // Invoking after the save means listeners never see an event for a delete that failed
            // to commit.
            _eventInvoker.Invoke(deletedEvent);

            return new Result();
        }

        /// <summary>
        /// The history entry reuses the item's new Modified time and ModifiedBy principal, so both
        /// must already be set.
        /// </summary>
        private void AddItemHistory(GM_Item item)
        {
            item.ItemHistory.Add(
                new GM_ItemHistory
                {
                    Comment = "Item deleted",
                    Created = item.Modified.Value,
                    CreatedBy = item.ModifiedBy.Value,
                });
        }

        public class Command : IFeatureCommand
        {
            [JsonIgnore]
            public int ItemId { get; set; }
        }

        public class Result : IFeatureResult
        {

        }
    }
}
