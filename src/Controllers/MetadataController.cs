using GovernMetadata.BLL.V1.Domain.Features.Metadata;
using GovernMetadata.BLL.V1.Domain.Features.Metadata.Dto;
using GovernMetadata.BLL.V1.Domain.Features.Metadata.Schemas.GetValidTypes;
using GovernMetadata.BLL.V1.Domain.PipelineBehaviors;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using Meldevia365.BLL.Attributes;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace GovernMetadata.BLL.V1.Controllers
{
    [RoutePrefix("api/meldevia/governmetadata/v1/metadatadefinitions")]
    [APIVersion("GovernMetadata", "1.0.0.0", true, false, "ShowGovernMetadataModule", null)]
    public class MetadataController : ApiController
    {
        private readonly FeaturePipeline _featurePipeline;

        public MetadataController(ILogger logger)
        {
            _featurePipeline = new FeaturePipeline();
            _featurePipeline.AddBehavior(new LogRequestPipelineBehavior(logger));
        }

        /// <summary>
        ///     Get all Metadata definitions currently Active
        /// </summary>
        /// <returns>A list of Metadata definitions</returns>
        [HttpGet, Route]
        public async Task<IEnumerable<MetadataDefinitionDto>> GetAll()
        {
            var feature = Ioc.Resolve<GetAllMetadataDefinition>();
            var result = await _featurePipeline.ExecuteAsync<GetAllMetadataDefinition.Query, GetAllMetadataDefinition.Result>(feature, new GetAllMetadataDefinition.Query());
            return result.Metadata;
        }

        /// <summary>
        ///     Get the Metadata definition with the specified ID
        /// </summary>
        /// <param name="metadataId">The ID of the Metadata definition</param>
        /// <returns>The Matching Metadata definition</returns>
        [HttpGet, Route("{metadataId}")]
        public async Task<MetadataDefinitionDto> GetSingle(int metadataId)
        {
            var feature = Ioc.Resolve<GetSingleMetadataDefinition>();
            var result = await _featurePipeline.ExecuteAsync<GetSingleMetadataDefinition.Query, GetSingleMetadataDefinition.Result>(feature, new GetSingleMetadataDefinition.Query { Id = metadataId });
            return result.MetadataDefinition;
        }

        /// <summary>
        ///     Create a Metadata definition
        /// </summary>
        /// <param name="command">The command object containing all input which define the new Metadata definition</param>
        /// <returns>A result object stating whether the Metadata definition was succesffuly created</returns>
        [HttpPost, Route]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ModuleAdministrator)]
        public async Task<CreateMetadataDefinition.Result> Create(CreateMetadataDefinition.Command command)
        {
            var feature = Ioc.Resolve<CreateMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<CreateMetadataDefinition.Command, CreateMetadataDefinition.Result>(feature, command);
        }

        /// <summary>
        ///     Update a Metadata definition
        /// </summary>
        /// <param name="metadataId">The ID of the Metadata definition to update</param>
        /// <param name="command">The command object containing data to update</param>
        /// <returns>A result object stating whether the Metadata definition was succesffuly updated</returns>
        [HttpPut, Route("{metadataId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ModuleAdministrator)]
        public async Task<UpdateMetadataDefinition.Result> Update(int metadataId, UpdateMetadataDefinition.Command command)
        {
            command.Id = metadataId;
            var feature = Ioc.Resolve<UpdateMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<UpdateMetadataDefinition.Command, UpdateMetadataDefinition.Result>(feature, command);
        }

        /// <summary>
        ///     Delete a Metadata definition. This is a Soft or Logical delete, the item is not permanently deleted
        ///     and can be undeleted.
        /// </summary>
        /// <param name="metadataId">The ID of the Metadata definition to Delete</param>
        /// <returns>A result object stating whether the Metadata definition was succesffuly deleted</returns>
        [HttpDelete, Route("{metadataId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ModuleAdministrator)]
        public async Task<DeleteMetadataDefinition.Result> Delete(int metadataId)
        {
            var feature = Ioc.Resolve<DeleteMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<DeleteMetadataDefinition.Command, DeleteMetadataDefinition.Result>(feature, new DeleteMetadataDefinition.Command { Id = metadataId });
        }

        /// <summary>
        ///     Undelete a Metadata definition that was previously deleted.
        /// </summary>
        /// <param name="metadataId">The ID of the Metadata definition to Undelete</param>
        /// <returns>A result object stating whether the Metadata definition was succesffuly Undeleted</returns>
        [HttpPut, Route("{metadataId}/actions/undelete")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ModuleAdministrator)]
        public async Task<UndeleteMetadataDefinition.Result> Undelete(int metadataId)
        {
            var feature = Ioc.Resolve<UndeleteMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<UndeleteMetadataDefinition.Command, UndeleteMetadataDefinition.Result>(feature, new UndeleteMetadataDefinition.Command { Id = metadataId });
        }

        /// <summary>
        ///     Get all supported property types
        /// </summary>
        /// <returns>A list of types, at the moment these are the same as the JSON Schema Core Specification types</returns>
        [HttpGet, Route("types")]
        public async Task<IEnumerable<string>> GetValidTypes()
        {
            var feature = Ioc.Resolve<GetValidTypes>();
            var result = await _featurePipeline.ExecuteAsync<GetValidTypes.Query, GetValidTypes.Result>(feature, new GetValidTypes.Query());
            return result.ValidTypes;
        }
    }
}
