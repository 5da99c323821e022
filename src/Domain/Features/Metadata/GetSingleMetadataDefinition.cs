/*
 * Reads one metadata definition by Id and returns it as a MetadataDefinitionDto with its stored
 * schema parsed, or throws MetadataNotFoundException when no row has that Id.
 */
using System.Data.Entity;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Metadata.Dto;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class GetSingleMetadataDefinition : IFeature<GetSingleMetadataDefinition.Query, GetSingleMetadataDefinition.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetSingleMetadataDefinition(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // No Deleted filter is applied, so a soft-deleted definition is still returned here,
            // unlike the list and get-all features.
            GM_MetadataDefinition metadataDefinition = await _container.GM_MetadataDefinition.FirstOrDefaultAsync(x => x.Id == command.Id);
            if (metadataDefinition == null)
                throw new MetadataNotFoundException(command.Id);

            // Parsing runs here rather than deferred, so a stored schema that cannot be parsed
            // makes ExecuteAsync itself throw.
            return new Result()
            {
                MetadataDefinition = new MetadataDefinitionDto
                {
                    Id = metadataDefinition.Id,
                    InternalName = metadataDefinition.MetadataName,
                    Schema = SchemaParser.Parse(metadataDefinition.Schema)
                }
            };
        }
        public class Query : IFeatureCommand
        {
            public int Id { get; set; }
        }

        public class Result : IFeatureResult
        {
            public MetadataDefinitionDto MetadataDefinition { get; set; }
        }
    }
}
