/*
 * Renames an existing item type. The new name is refused if another item type already has it when
 * both are lower-cased. The change log holds the item type as loaded and the command, so both the
 * old and the new name appear. The log and the rename are saved together.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes
{
    public class UpdateItemType : IFeature<UpdateItemType.Command, UpdateItemType.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public UpdateItemType(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            var itemType = await _container.GM_ItemType.FindAsync(command.Id);

            if (itemType == null)
            {
                throw new ItemTypeNotFoundException(command.Id);
            }

            // Leaving out command.Id lets an item type keep its own name or change only its letter
            // case, for example "report" to "Report", without failing the duplicate check.
            if (_container.GM_ItemType.Any(x => x.Name.ToLower() == command.Name.ToLower() && x.Id != command.Id))
            {
                throw new ItemTypeAlreadyExistsException(command.Name);
            }

            // itemType is serialized here, before Name is assigned, so the log keeps the old name.
            // Moving the assignment above this line would log the new name on both sides.
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = "ItemType updated: " + JsonConvert.SerializeObject(itemType) + " => " + JsonConvert.SerializeObject(command)
            });

            itemType.Name = command.Name;
            await _container.SaveChangesAsync();

            return new Result
            {
                Id = itemType.Id,
            };
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// Id is ignored by JSON, so only Name comes from a request body and the caller sets
            /// Id.
            /// </summary>
            [JsonIgnore]
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
