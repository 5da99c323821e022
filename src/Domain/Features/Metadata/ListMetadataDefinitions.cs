/*
 * Lists the metadata definitions bound to one item type, in that item type's configured order. It
 * reads the binding table through the query container, loads each binding's definition in the same
 * query, skips bindings whose definition is soft-deleted, and maps each binding to a DTO with the
 * stored schema parsed.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class ListMetadataDefinitions : IFeature<ListMetadataDefinitions.Query, ListMetadataDefinitions.Result>
    {
        private GovernMetadataQueryContainer _container;

        public ListMetadataDefinitions(GovernMetadataQueryContainer container)
        {
            _container = container;
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            // Ties on SortOrder are broken by binding Id, so bindings with SortOrder 1, 1, 2 and
            // Ids 7, 3, 5 come out in the order 3, 7, 5.
            var itemTypeMetadata = await _container.GM_ItemTypeMetadataDefinitionBinding
                .Include(x => x.MetadataDefinition)
                .Where(x => x.ItemTypeId == command.ItemTypeId && !x.MetadataDefinition.Deleted)
                .OrderBy(x => x.SortOrder)
                .ThenBy(x => x.Id)
                .ToListAsync();

            // Select is deferred, so SchemaParser.Parse runs when the caller enumerates Metadata,
            // once per enumeration, and a bad stored schema throws there rather than inside
            // ExecuteAsync.
            return new Result()
            {

                Metadata = itemTypeMetadata.Select(x => new Result.MetadataDefinitionDto
                {
                    Id = x.MetadataDefinition.Id,
                    InternalName = x.MetadataDefinition.MetadataName,
                    Schema = SchemaParser.Parse(x.MetadataDefinition.Schema),
                    SortOrder = x.SortOrder

                })
            };
        }
        public class Query : IFeatureCommand
        {
            /// <summary>
            /// An item type with no live bindings yields an empty sequence, not an exception.
            /// </summary>
            public int ItemTypeId { get; set; }
        }

        public class Result : IFeatureResult
        {
            public IEnumerable<MetadataDefinitionDto> Metadata { get; set; } = new List<MetadataDefinitionDto>();

            public class MetadataDefinitionDto
            {
                public int Id { get; set; }
                public string InternalName { get; set; }
                public GovernMetadata.Model.Definitions.ISchema Schema { get; set; }
                /// <summary>
                /// Taken from the binding, so one definition can have a different position on each
                /// item type.
                /// </summary>
                public int SortOrder {get;set;}
            }
        }
        
    }
}
