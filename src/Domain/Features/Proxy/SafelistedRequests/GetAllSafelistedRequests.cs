/*
 * Lists every safelist entry, mapping each stored row to a SafelistedRequestDto with its id, URL
 * and method. It reads through the query container, not the writable container that the create,
 * update and delete features use.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests
{
    public class GetAllSafelistedRequests : IFeature<GetAllSafelistedRequests.Query, GetAllSafelistedRequests.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetAllSafelistedRequests(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            var requests = await _container.GM_WhitelistedRequest.ToListAsync();

            // The rows are already in memory after ToListAsync, so Select runs in memory; it is
            // deferred and runs again each time Requests is enumerated.
            return new Result {
                Requests = requests.Select(x => new SafelistedRequestDto {
                    Id = x.Id,
                    Url = x.Url,
                    Method = x.Method
                })
            };
        }

        public class Query : IFeatureCommand { }

        public class Result : IFeatureResult
        {
            public IEnumerable<SafelistedRequestDto> Requests { get; set; } = new List<SafelistedRequestDto>();
        }
    }
}
