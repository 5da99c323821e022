using GovernMetadata.BLL.V1.Domain.Features.Proxy;
using GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests;
using GovernMetadata.BLL.V1.Domain.Features.Proxy.SafelistedRequests.Dto;
using GovernMetadata.BLL.V1.Domain.PipelineBehaviors;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using Newtonsoft.Json.Linq;
using Meldevia365.BLL.Attributes;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace GovernMetadata.BLL.V1.Controllers
{
    [RoutePrefix("api/meldevia/governmetadata/v1/proxy")]
    [APIVersion("GovernMetadata", "1.0.0.0", true, false, "ShowGovernMetadataModule", null)]
    public class ProxyController : ApiController
    {
        private readonly FeaturePipeline _featurePipeline;

        public ProxyController(ILogger logger)
        {
            _featurePipeline = new FeaturePipeline();
            _featurePipeline.AddBehavior(new LogRequestPipelineBehavior(logger));
        }

        [HttpPost, Route("invokeElevated")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.MeldeviaAccountAnonymous, MeldeviaRole.ModuleAdministrator)]
        public Task<InvokeAsGraphUser.Result> InvokeElevated(string method, string url, [FromBody] JToken body, string serviceaccount = "GraphUser")
        {
            var cmd = new InvokeAsGraphUser.Command()
            {
                Method = method,
                Url = url,
                Body = body,
                ServiceAccount = serviceaccount
            };

            var feature = Ioc.Resolve<InvokeAsGraphUser>();
            return _featurePipeline.ExecuteAsync<InvokeAsGraphUser.Command, InvokeAsGraphUser.Result>(feature, cmd);
        }

        #region "Safelisting of API requests"

        /// <summary>
        ///     Get all safe listed API requests currently Active
        /// </summary>
        /// <returns>A list of safe listed API requests</returns>
        [HttpGet, Route("safelistedrequests")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.MeldeviaAccountAnonymous)]
        public async Task<IEnumerable<SafelistedRequestDto>> GetAllSafelistedRequests()
        {
            var query = new GetAllSafelistedRequests.Query();
            var feature = Ioc.Resolve<GetAllSafelistedRequests>();
            var result = await _featurePipeline.ExecuteAsync<GetAllSafelistedRequests.Query, GetAllSafelistedRequests.Result>(feature, query);
            return result.Requests;
        }

        /// <summary>
        ///     Create a safe listed API request
        /// </summary>
        /// <param name="command">The command object containing all input which define the new API request to be safe listed</param>
        /// <returns>A result object stating whether the safe listed API request was succesffuly created</returns>
        [HttpPost, Route("safelistedrequests")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.MeldeviaAccountAnonymous)]
        public Task<CreateSafelistedRequest.Result> CreateSafelistedRequest(CreateSafelistedRequest.Command command)
        {
            var feature = Ioc.Resolve<CreateSafelistedRequest>();
            return _featurePipeline.ExecuteAsync<CreateSafelistedRequest.Command, CreateSafelistedRequest.Result>(feature, command);
        }

        /// <summary>
        ///     Update a safelisted API Request
        /// </summary>
        /// <param name="requestId">The ID of the safelisted API Request to update</param>
        /// <param name="command">The command object containing data to update</param>
        /// <returns>A result object stating whether the safelisted API Request was succesffuly updated</returns>
        [HttpPut, Route("safelistedrequests/{requestId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.MeldeviaAccountAnonymous)]
        public Task<UpdateSafelistedRequest.Result> UpdateSafelistedRequest(int requestId, UpdateSafelistedRequest.Command command)
        {
            command.Id = requestId;

            var feature = Ioc.Resolve<UpdateSafelistedRequest>();
            return _featurePipeline.ExecuteAsync<UpdateSafelistedRequest.Command, UpdateSafelistedRequest.Result>(feature, command);
        }

        /// <summary>
        ///     Delete a Safelisted API Request. This is a Soft or Logical delete, the item is not permanently deleted
        ///     and can be undeleted.
        /// </summary>
        /// <param name="requestId">The ID of the Request to Delete</param>
        /// <returns>A result object stating whether the request was succesffuly deleted</returns>
        [HttpDelete, Route("safelistedrequests/{requestId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.MeldeviaAccountAnonymous)]
        public Task<DeleteSafelistedRequest.Result> DeleteSafelistedRequest(int requestId)
        {
            var cmd = new DeleteSafelistedRequest.Command { Id = requestId };
            var feature = Ioc.Resolve<DeleteSafelistedRequest>();
            return _featurePipeline.ExecuteAsync<DeleteSafelistedRequest.Command, DeleteSafelistedRequest.Result>(feature, cmd);
        }

        #endregion
    }
}
