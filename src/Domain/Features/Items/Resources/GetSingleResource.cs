/*
 * Returns one named resource of one item. It runs GetSingle for the item and takes the first
 * resource whose Name equals ResourceName under case-sensitive string equality. A missing item
 * raises ItemNotFoundException, and a missing resource raises ResourceNotFoundException. The
 * result is a new ResourceDto holding the found resource's Name and Data.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using System.Threading.Tasks;
using System.Linq;

namespace GovernMetadata.BLL.V1.Domain.Features.Items.Resources
{
    public class GetSingleResource : IFeature<GetSingleResource.Query, GetSingleResource.Result>
    {
        private GetSingle _getSingle;

        public GetSingleResource(GetSingle getSingle)
        {
            _getSingle = getSingle;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            var result = await _getSingle.ExecuteAsync(new GetSingle.Query { ItemId = command.ItemId });

            if (result.Item is null)
            {
                throw new ItemNotFoundException(command.ItemId);
            }

            // A null ResourceName matches only a resource whose Name is also null.
            var resource = result.Item.Resources.FirstOrDefault(x => x.Name == command.ResourceName);

            if (resource is null)
            {
                throw new ResourceNotFoundException(command.ResourceName);
            }

            return new Result { Resource = new ResourceDto { Name = resource.Name, Data = resource.Data } };
        }

        public class Query : IFeatureCommand
        {
            public int ItemId { get; set; }
            public string ResourceName { get; set; }
        }

        public class Result : IFeatureResult
        {
            public ResourceDto Resource { get; set; }
        }
    }
}
