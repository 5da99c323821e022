/*
 * Returns every metadata definition that is not soft-deleted, across all item types, each mapped
 * to the shared MetadataDefinitionDto with its stored schema parsed. Bindings and sort order play
 * no part here.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Metadata.Dto;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class GetAllMetadataDefinition : IFeature<GetAllMetadataDefinition.Query, GetAllMetadataDefinition.Result>
    {
        private GovernMetadataQueryContainer _container;

        public GetAllMetadataDefinition(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // No ordering is applied, so the order is whatever the store returns.
            var allMetadata = await _container.GM_MetadataDefinition.Where(x => x.Deleted != true).ToListAsync();
            // The mapping is deferred: schemas are parsed when the caller enumerates Metadata, and
            // again on each enumeration.
            return new Result()
            {

                Metadata = allMetadata.Select(x => new MetadataDefinitionDto
                {
                    Id = x.Id,
                    InternalName = x.MetadataName,
                    Schema = SchemaParser.Parse(x.Schema)
                })
            };
        }
        /// <summary>
        /// No filters are taken; every call returns the full live set.
        /// </summary>
        public class Query : IFeatureCommand
        {
        }

        public class Result : IFeatureResult
        {
            public IEnumerable<MetadataDefinitionDto> Metadata { get; set; } = new List<MetadataDefinitionDto>();
        }
    }
}
