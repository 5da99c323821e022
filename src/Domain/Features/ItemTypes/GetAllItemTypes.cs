/*
 * Returns every item type as an ItemTypeDto, read through the query container.
 * ItemTypeDto.ProjectTo is passed to Select on the query, so the mapping is part of the store
 * query. No filter or ordering is applied, and an empty table gives an empty list.
 */
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Get.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes
{
    public class GetAllItemTypes : IFeature<GetAllItemTypes.Query, GetAllItemTypes.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetAllItemTypes(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            var result = new Result
            {
                ItemTypes = await _container.GM_ItemType
                    .Select(ItemTypeDto.ProjectTo())
                    .ToListAsync(),
            };

            return result;
        }

        public class Query : IFeatureCommand
        { }

        public class Result : IFeatureResult
        {
            /// <summary>
            /// Starts as an empty list, so a Result built without setting it never holds null.
            /// </summary>
            public IEnumerable<ItemTypeDto> ItemTypes { get; set; } = new List<ItemTypeDto>();
        }
    }
}
