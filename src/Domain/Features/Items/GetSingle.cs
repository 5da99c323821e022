/*
 * Fetches a single item by reusing GetAll with an id filter and a page of one, and throws
 * ItemNotFoundException when that page is empty; the result uses GetAll's item type.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public class GetSingle : IFeature<GetSingle.Query, GetSingle.Result>
    {
        private GetAll _getAll;

        public GetSingle(GetAll getAll)
        {
            _getAll = getAll;
        }
        public async Task<Result> ExecuteAsync(Query command)
        {
            // For ItemId 42 the filter text is "id eq 42"; Take 1 keeps only the first match
            // GetAll returns.
            var result = await _getAll.ExecuteAsync(new GetAll.Query
            {
                Skip = 0,
                Take = 1,
                Filters = new string[] { $"id eq {command.ItemId}" }
            });

            var first = result.Items.FirstOrDefault();

            if (first == null)
                throw new ItemNotFoundException(command.ItemId);

            return new Result
            {
                Item = first
            };
        }

        public class Query : IFeatureCommand
        {
            public int ItemId { get; set; }
        }

        public class Result : IFeatureResult
        {
            public GetAll.Result.Item Item { get; set; }
        }
    }
}
