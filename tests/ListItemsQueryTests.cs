/*
 * Exercises GetAllFilterParser, GetAllQueryBuilder and the listing SQL without a database. A
 * builder over four in-memory definitions takes filters, free text, paging and order; Build fills
 * a format string whose {0}, {1} and {2} receive the where clause, the order by and the ordering
 * joins, so a test can read one fragment alone. The last test fills the embedded GetAll.sql and
 * checks it with the ScriptDom T-SQL parser. Free-text quote handling is checked through the
 * controller with Api.CommandOf.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items;
using GovernMetadata.BLL.V1.Infrastructure.EmbeddedResources;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace GovernMetadata.Tests
{
    /// <summary>
    /// Listing items runs T-SQL, which needs SQL Server: its filters, query building and SQL are
    /// tested here without a database.
    /// </summary>
    public class ListItemsQueryTests
    {
        /// <summary>
        /// Filters match these names without regard to case: "code" and "approved" find Code and
        /// Approved.
        /// </summary>
        private static GetAllQueryBuilder Builder() => new GetAllQueryBuilder(new[]
        {
            GM_MetadataDefinition.Create("Code", SchemaParser.Parse("{\"type\":\"text\",\"label\":\"Code\"}")),
            GM_MetadataDefinition.Create("Approved", SchemaParser.Parse("{\"type\":\"checkbox\",\"label\":\"Approved\"}")),
            GM_MetadataDefinition.Create("Topic", SchemaParser.Parse("{\"type\":\"taxonomy\",\"label\":\"Topic\"}")),
            GM_MetadataDefinition.Create("Owner", SchemaParser.Parse("{\"type\":\"principal\",\"label\":\"Owner\"}"))
        });

        private static string Where(params string[] filters)
        {
            var builder = Builder();
            builder.AddFilters(filters);
            // "{0}" keeps only the where clause.
            return builder.Build("{0}");
        }

        /// <summary>
        /// Single throws if no parameter, or more than one, has that name.
        /// </summary>
        private static object Parameter(GetAllQueryBuilder builder, string name) => builder.GetSqlParameters().Single(x => x.ParameterName == name).Value;

        [Theory]
        [InlineData("code eq P-7", "code", "=", "P-7")]
        [InlineData("\"Project code\" neq 'a b'", "Project code", "<>", "a b")]
        [InlineData("'Code' lt \"a b\"", "Code", "<", "a b")]
        [InlineData("code like P*", "code", "like", "P%")]
        [InlineData("code eq null", "code", "is", "null")]
        [InlineData("code != NULL", "code", "is not", "null")]
        public void A_filter_splits_into_name_operator_and_value(string filter, string name, string op, string value)
        {
            var parsed = GetAllFilterParser.Parse(new[] { filter }).Single();

            Assert.Equal(new[] { name, op, value }, new[] { parsed.Name, parsed.Operator, parsed.Value });
        }

        [Fact]
        public void An_unsupported_operator_is_refused()
        {
            // ToList forces the parse; Assert.Throws wants exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => GetAllFilterParser.Parse(new[] { "code between 1" }).ToList());
        }

        [Fact]
        public void Filters_become_where_clauses_on_their_columns_with_typed_parameters()
        {
            var builder = Builder();
            builder.AddFilters(new[] { "id eq 5", "approved eq true", "topic/id eq 6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11", "owner eq 2", "resources/data/file/url eq x" });
            var sql = builder.Build("{0}");

            // Each filter gets its index in its parameter names. Deleted items are always left
            // out, ids compare on the item, checkbox, term id and principal compare on their typed
            // columns, and resource data is compared through a JSON path on its lower-cased text.
            Assert.Equal(" WHERE item.Deleted = 0 AND (item.id = @itemFilter0)" +
                " AND (metadataDefinition.MetadataName = @metadataName1 AND metadata.ValueBool = @metadataValue1)" +
                " AND (metadataDefinition.MetadataName = @metadataName2 AND metadata.ValueTermId = @metadataValue2)" +
                " AND (metadataDefinition.MetadataName = @metadataName3 AND metadata.ValuePrincipalId = @metadataValue3)" +
                " AND JSON_VALUE(LOWER(res.Data), @resourceFilterPath4) = @resourceFilterValue4", sql);
            Assert.Equal(5, Parameter(builder, "@itemFilter0"));
            Assert.Equal(true, Parameter(builder, "@metadataValue1"));
            // The term id arrives as a Guid, not as a string.
            Assert.Equal(new Guid("6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11"), Parameter(builder, "@metadataValue2"));
            Assert.Equal(2, Parameter(builder, "@metadataValue3"));
            Assert.Equal("$.file.url", Parameter(builder, "@resourceFilterPath4"));
        }

        [Fact]
        public void Term_labels_principal_fields_and_null_values_are_compared_as_such()
        {
            Assert.Contains("metadata.ValueText like @metadataValue0", Where("topic/label like Fin*"));
            // Principal subfields compare through a subquery on the Principal table.
            Assert.Contains("metadata.ValuePrincipalId IN(SELECT PrincipalID FROM Principal WHERE loginname = @metadataValue0)", Where("owner/loginname eq admin@example.test"));
            // A text field compared with null tests ValueText for null.
            Assert.Contains("metadata.ValueText is null", Where("code eq null"));
        }

        [Fact]
        public void Unknown_fields_and_a_non_numeric_id_are_refused()
        {
            Assert.Throws<InvalidFilterException>(() => Where("colour eq red"));
            Assert.Throws<InvalidFilterException>(() => Where("resources/owner eq x"));
            // A non-numeric id throws a plain Exception, not InvalidFilterException.
            Assert.Throws<Exception>(() => Where("id eq five"));
        }

        [Fact]
        public void Order_by_joins_each_field_and_orders_by_its_largest_value()
        {
            var builder = Builder();
            builder.AddOrderBy("Code desc, Approved");

            // Each order field gets its own join alias, and MAX takes the largest value per item;
            // the bit column is converted to int because SQL Server's MAX does not accept bit. A
            // field without a direction sorts asc.
            Assert.Equal(" ORDER BY MAX(metadataForOrdering0.ValueText) desc, MAX(CONVERT(int,metadataForOrdering1.ValueBool)) asc", builder.Build("{1}"));
            Assert.Contains("LEFT JOIN GM_Metadata as metadataForOrdering1 ON metadataForOrdering1.ItemId = item.Id AND metadataForOrdering1.MetadataName = @metadataForOrdering1Name", builder.Build("{2}"));
            // An unknown order field throws a plain Exception.
            Assert.Throws<Exception>(() => Builder().AddOrderBy("Colour"));
        }

        [Fact]
        public void Free_text_loses_its_surrounding_quotes_and_gains_a_trailing_wildcard()
        {
            // %22 is an encoded double quote: "contract" loses its quotes and gains *, while
            // "con*act", which already holds a *, gains none.
            Assert.Equal("contract*", Api.CommandOf<GetAll.Query>(HttpMethod.Get, "items?freetext=%22contract%22").Freetext);
            Assert.Equal("con*act", Api.CommandOf<GetAll.Query>(HttpMethod.Get, "items?freetext=%22con*act%22").Freetext);
        }

        [Fact]
        public void The_listing_sql_parses_as_TSql_with_filters_freetext_and_order_by()
        {
            var builder = Builder();
            // The builder gets the quoted form, and its parameter becomes "contract%": quotes
            // stripped and * turned into %.
            builder.AddFreetext("\"contract*\"");
            builder.AddFilters(new[] { "code eq P-7", "topic/label like Fin*", "owner/email eq a@example.test", "resources/name eq document", "approved eq null" });
            builder.AddSkipAndTake(0, 30);
            builder.AddOrderBy("Topic desc, Approved");
            var sql = builder.Build(EmbeddedResourceUtility.GetEmbeddedResource("GetAll.sql"));

            // True turns quoted identifiers on; errors are collected rather than thrown.
            new TSql160Parser(true).Parse(new StringReader(sql), out var errors);

            // Projecting each error to line and message shows them in the failure output.
            Assert.Empty(errors.Select(x => $"{x.Line}: {x.Message}"));
            Assert.Contains("(metadata.ValueText LIKE @freetextValue)", sql);
            Assert.Equal("contract%", Parameter(builder, "@freetextValue"));
        }
    }
}
