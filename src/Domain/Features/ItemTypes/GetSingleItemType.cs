/*
 * Reads one item type by Id from the query container, projected to ItemTypeDto, and throws
 * ItemTypeNotFoundException when no row matches.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Get.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes
{
    public class GetSingleItemType : IFeature<GetSingleItemType.Query, GetSingleItemType.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetSingleItemType(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // The filtered projection is turned into a list, so the not-found case is told apart
            // from the found case without a second query.
            var itemTypes = await _container.GM_ItemType
                .Where(x => x.Id == command.Id)
                .Select(ItemTypeDto.ProjectTo())
                .ToListAsync();

            if (!itemTypes.Any())
            {
                throw new ItemTypeNotFoundException(command.Id);
            }

            // Single throws if more than one row shares the Id, so at most one row is expected
            // here.
            return new Result
            {
                ItemType = itemTypes.Single()
            };
        }

        public class Query : IFeatureCommand
        {
            public int Id { get; set; }
        }

        public class Result : IFeatureResult
        {
            public ItemTypeDto ItemType { get; set; }
        }
    }
}
