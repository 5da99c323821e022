/*
 * Removes one safelist entry by id, so InvokeAsGraphUser refuses the Graph calls that matched it
 * from then on. An unknown id raises SafelistedRequestNotFoundException and nothing is saved; on
 * success an empty Result is returned.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests
{
    public class DeleteSafelistedRequest : IFeature<DeleteSafelistedRequest.Command, DeleteSafelistedRequest.Result>
    {
        private GovernMetadataContainer _container;

        public DeleteSafelistedRequest(GovernMetadataContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Find looks among the context's tracked entities first and queries the database only
            // when the id is not there; it runs synchronously.
            var request = _container.GM_WhitelistedRequest.Find(command.Id);
            if (request == null)
            {
                throw new SafelistedRequestNotFoundException(command.Id);
            }

            _container.GM_WhitelistedRequest.Remove(request);
            await _container.SaveChangesAsync();

            return new Result { };
        }

        public class Command : IFeatureCommand
        {
            public int Id { get; set; }
        }

        public class Result : IFeatureResult { }
    }
}
