/*
 * Replaces the URL and method of an existing safelist entry, lower-casing and validating them as
 * CreateSafelistedRequest does before the row is looked up. Because validation runs first, an
 * invalid body is reported even when the id does not exist. An unknown id raises
 * SafelistedRequestNotFoundException, and the updated row's id is returned.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using System;
using System.Threading.Tasks;
using System.Data.Entity;
using Newtonsoft.Json;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests
{
    public class UpdateSafelistedRequest : IFeature<UpdateSafelistedRequest.Command, UpdateSafelistedRequest.Result>
    {
        private GovernMetadataContainer _container;

        public UpdateSafelistedRequest(GovernMetadataContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            command.Method = command.Method?.ToLower();
            command.Url = command.Url?.ToLower();

            if (string.IsNullOrWhiteSpace(command.Url))
            {
                throw new InvalidRequestException("Url cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(command.Method))
            {
                throw new InvalidRequestException("Method cannot be empty");
            }

            if(command.Method != "get" && command.Method != "post" && command.Method != "put"
                    && command.Method != "delete" && command.Method != "patch")
            {
                throw new InvalidRequestException("Invalid method. Supported: get, post, put, delete");
            }

            var whitelistedRequest = _container.GM_WhitelistedRequest.Find(command.Id);

            if (whitelistedRequest == null)
            {
                throw new SafelistedRequestNotFoundException(command.Id);
            }

            whitelistedRequest.Url = command.Url;
            // The row from Find is tracked, so setting its properties is enough for
            // SaveChangesAsync to write them.
            whitelistedRequest.Method = command.Method;

            await _container.SaveChangesAsync();

            return new Result {
                Id = whitelistedRequest.Id
            };
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// Id is excluded from JSON serialization, so it is never taken from a request body and
            /// must be set separately by whoever builds the command.
            /// </summary>
            [JsonIgnore]
            public int Id { get; set; }
            public string Url { get; set; }
            public string Method { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
