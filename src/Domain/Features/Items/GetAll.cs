/*
 * Lists items in pages. It first loads the metadata definitions that are not deleted. These
 * definitions, together with the query's freetext, filters, paging and ordering, feed a
 * GetAllQueryBuilder, which turns an embedded SQL script into the final command. The command
 * returns four record sets, which MapResult reads by position: the total count, item rows,
 * resource rows and metadata rows. Resources and metadata are attached to the items whose Id
 * matches each row's ItemId. The script text is read into a static field on first construction and
 * reused by every later instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Metadata;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using GovernMetadata.BLL.V1.Infrastructure.EmbeddedResources;
using System.Data.SqlClient;
using GovernMetadata.Model.Values;
using System.Linq.Expressions;
using System.Data.Entity;
using GovernMetadata.Model.Model;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public class GetAll : IFeature<GetAll.Query, GetAll.Result>
    {
        private GovernMetadataQueryContainer _container;

        /// <summary>
        /// Need a cache so that the sql is not loaded every time
        /// Dont want to try and figure out how to inject an app wide instance
        /// (value does not change at all after application is started)
        /// </summary>
        private static string CachedSqlScript;

        public GetAll(GovernMetadataQueryContainer container)
        {
            _container = container;

            if (CachedSqlScript == null)
            {
                CachedSqlScript = EmbeddedResourceUtility.GetEmbeddedResource("GetAll.sql");
            }
        }

        /// <summary>
        /// Both the query builder and MapResult look names up in this list. A deleted definition's
        /// name is therefore rejected as a filter or order field, and its metadata rows are skipped
        /// when mapping.
        /// </summary>
        private async Task<IEnumerable<GM_MetadataDefinition>> GetMetadataDefinitionsAsync()
        {
            return await _container.GM_MetadataDefinition.Where(x => !x.Deleted).ToListAsync();
        }

        public async Task<Result> ExecuteAsync(Query command)
        {
            var metadataDefinitions = await GetMetadataDefinitionsAsync();
            var queryBuilder = new GetAllQueryBuilder(metadataDefinitions);

            // Each Add call appends to the builder's lists, so this call order sets the order of
            // WHERE conditions and parameters. The freetext condition comes before the
            // `item.Deleted = 0` condition that AddFilters always adds. Build must come after all
            // of them.
            queryBuilder.AddFreetext(command.Freetext);
            queryBuilder.AddFilters(command.Filters);
            queryBuilder.AddSkipAndTake(command.Skip, command.Take);
            queryBuilder.AddOrderBy(command.OrderBy);

            var sql = queryBuilder.Build(CachedSqlScript);

            // This call is not awaited and returns the record sets directly. The parameters are
            // the builder's accumulated list, so they match the names placed in the built SQL.
            var result =  _container.ExecuteSqlQueryCommand(sql, CommandType.Text, queryBuilder.GetSqlParameters().ToArray());

            return MapResult(metadataDefinitions, result);
        }

        /// <summary>
        /// Record set 0 must hold at least one row, because First throws on an empty sequence.
        /// Record set 1 becomes the items. CreatedBy and ModifiedBy stay null when the login name
        /// column is DBNull. Otherwise a Principal is built, with a DBNull email turned into an
        /// empty string and a DBNull group id kept as null.
        /// </summary>
        private Result MapResult(IEnumerable<GM_MetadataDefinition> metadataDefinitions, List<List<IDataRecord>> queryResult)
        {
            var result = new Result
            {
                TotalCount = queryResult[0].Select(row => (int)row["totalCount"]).First(),
                Items = queryResult[1].Select(row => new Result.Item
                {
                    Id = (int)row["Id"],
                    ItemType = new Result.ItemTypeDto
                    {
                        Id = (int)row["ItemTypeId"],
                        Name = (string)row["ItemTypeName"]
                    },
                    Created = (DateTimeOffset)row["Created"],
                    CreatedBy = row["createdByLoginName"] is DBNull ? null : new Principal((int)row["createdByPrincipalId"],
                                                                                           row["createdByLoginName"] is DBNull ? string.Empty : (string)row["createdByLoginName"],
                                                                                          (string)row["createdByDisplayName"],
                                                                                          row["createdByEmail"] is DBNull ? string.Empty : (string)row["createdByEmail"],
                                                                                          row["createdByGroupId"] is DBNull ? (Guid?)null : (Guid)row["createdByGroupId"],
                                                                                          (int)row["createdByType"]),
                    Modified = row["Modified"] is DBNull ? (DateTimeOffset?)null : (DateTimeOffset)row["Modified"],
                    ModifiedBy = row["modifiedByLoginName"] is DBNull ? null : new Principal((int)row["modifiedByPrincipalId"],
                                                                                          row["modifiedByLoginName"] is DBNull ? string.Empty : (string)row["modifiedByLoginName"],
                                                                                          (string)row["modifiedByDisplayName"],
                                                                                          row["modifiedByEmail"] is DBNull ? string.Empty : (string)row["modifiedByEmail"],
                                                                                          row["modifiedByGroupId"] is DBNull ? (Guid?)null : (Guid)row["modifiedByGroupId"],
                                                                                          (int)row["modifiedByType"])
                }).ToList()
            };

            // Each resource row is added to the first item whose Id equals its ItemId. A row with
            // no matching item is dropped through the null-conditional call. Data is read with `as
            // string`, so DBNull reaches GetResourceData as null.
            queryResult[2].ForEach(row =>
            {
                var resourceName = (string)row["Name"];

                result.Items.FirstOrDefault(x => x.Id == (int)row["ItemId"])?.Resources.Add(new ResourceDto
                {
                    Name = resourceName,
                    Data = ResourceData.GetResourceData(resourceName, row["Data"] as string)
                });
            });

            // Parsed schemas are kept per metadata name for this call only. For example, 100 rows
            // for the same name cause one SchemaParser.Parse and 99 dictionary hits.
            var schemas = new Dictionary<string, ISchema>();

            queryResult[3].ForEach(row =>
            {
                var metadataName = (string)row["MetadataName"];
                // The name match here is exact and case-sensitive, while the builder compares
                // lowercased names. A row whose name has no loaded definition is skipped.
                var definition = metadataDefinitions.FirstOrDefault(x => x.MetadataName == metadataName);

                if (definition == null)
                {
                    return;
                }

                var schema = default(ISchema);

                if (!schemas.TryGetValue(metadataName, out schema))
                {
                    schema = SchemaParser.Parse(definition.Schema);

                    schemas.Add(metadataName, schema);
                }

                // When no item has this ItemId, every `item?.` call is skipped, so the row leaves
                // the result unchanged.
                var item = result.Items.FirstOrDefault(x => x.Id == (int)row["ItemId"]);

                // Taxonomy values are gathered per item and name into one MetadataDto whose Value
                // is a List of Term. The first row creates the list and later rows append to it.
                // For example, three term rows for item 5 under one name give one entry holding
                // three terms.
                if (schema is TaxonomySchema)
                {
                    var metadataDto = item?.Metadata.FirstOrDefault(x => x.InternalName == metadataName);

                    if (metadataDto == null)
                    {
                        metadataDto = new MetadataDto { InternalName = metadataName, Value = new List<TaxonomySchema.Term>() };
                        item?.Metadata.Add(metadataDto);
                    }

                    (metadataDto.Value as List<TaxonomySchema.Term>).Add(schema.GetValueObject(MetadataValue.FromDataRecord(row)) as TaxonomySchema.Term);
                }
                else if (schema is PrincipalSchema && row["PrincipalID"] != DBNull.Value)
                {
                    // A principal-schema row whose PrincipalID is DBNull does not enter this
                    // branch. It falls to the final else and is added as its own single-value
                    // entry.
                    var metadataDto = item?.Metadata.FirstOrDefault(x => x.InternalName == metadataName);

                    if (metadataDto == null)
                    {
                        metadataDto = new MetadataDto { InternalName = metadataName, Value = new List<Principal>() };
                        item?.Metadata.Add(metadataDto);
                    }

                    // Unlike the CreatedBy mapping, a DBNull login name or email becomes null here
                    // rather than an empty string.
                    var list = metadataDto.Value as List<Principal>;
                    var principalID = (int)row["PrincipalID"];
                    var loginName = row["LoginName"] is DBNull ? null : (string)row["LoginName"];
                    var displayName = (string)row["DisplayName"];
                    var email = row["Email"] is DBNull ? null : (string)row["Email"];
                    var groupId = row["GroupId"] is DBNull ? (Guid?)null : (Guid)row["GroupId"];
                    var type = (int)row["Type"];

                    list.Add(new Principal(principalID, loginName, displayName, email, groupId, type));
                }
                else
                {
                    // Other schemas add one MetadataDto per row, so two rows with the same name
                    // for one item produce two entries.
                    item?.Metadata.Add(new MetadataDto { InternalName = metadataName, Value = schema.GetValueObject(MetadataValue.FromDataRecord(row)) });
                }
            });

            return result;
        }

        public class Query : IFeatureCommand
        {
            public int Skip { get; set; }
            public int Take { get; set; } = 100;
            public string OrderBy { get; set; }
            public string Freetext { get; set; }
            public IEnumerable<string> Filters { get; set; } = new List<string>();
        }

        /// <summary>
        /// TotalCount is read from the totalCount column of the first record set, and Items from
        /// the second.
        /// </summary>
        public class Result : IFeatureResult
        {
            public int TotalCount { get; set; }

            public IEnumerable<Item> Items { get; set; } = new List<Item>();

            public class Item
            {
                /// <summary>
                /// Id and ItemType have internal setters, so only code in this assembly, such as
                /// MapResult, can assign them.
                /// </summary>
                public int Id { get; internal set; }
                public ItemTypeDto ItemType { get; internal set; }
                public DateTimeOffset Created { get; set; }
                public Principal CreatedBy { get;  set; }
                public DateTimeOffset? Modified { get; set; }
                public Principal ModifiedBy { get; set; }
                /// <summary>
                /// Both lists start empty so MapResult can add to them without null checks. An item
                /// with no resource or metadata rows keeps empty lists.
                /// </summary>
                public List<ResourceDto> Resources { get; set; } = new List<ResourceDto>();
                public List<MetadataDto> Metadata { get; set; } = new List<MetadataDto>();
            }

            public class ItemTypeDto
            {
                public int Id { get; set; }
                public string Name { get; set; }
            }
        }
    }
}
