/*
 * Creates a new item type from a name, after checking that no existing item type has the same name
 * when both are lower-cased. It queues an admin change log entry for the current principal, then
 * the new GM_ItemType, and writes both with one SaveChangesAsync call. The result carries the new
 * item's Id, which is read only after that save.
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
    public class CreateItemType : IFeature<CreateItemType.Command, CreateItemType.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public CreateItemType(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Both sides are lowered before comparing, so "Report" and "report" count as the same
            // name, and the create is refused before anything is added to the container.
            if (_container.GM_ItemType.FirstOrDefault(x => x.Name.ToLower() == command.Name.ToLower()) != null)
            {
                throw new ItemTypeAlreadyExistsException(command.Name);
            }

            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = "ItemType created: " + JsonConvert.SerializeObject(command)
            });

            var itemType = GM_ItemType.Create(command.Name);
            _container.GM_ItemType.Add(itemType);

            await _container.SaveChangesAsync();

            // itemType.Id is read after SaveChangesAsync, so any key the store generates is
            // already set on the entity.
            return new Result
            {
                Id = itemType.Id
            };
        }

        public class Command : IFeatureCommand
        {
            public string Name { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
