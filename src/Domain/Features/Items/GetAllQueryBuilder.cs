/*
 * Builds the SQL for listing items by collecting WHERE conditions, LEFT JOIN clauses, ORDER BY
 * terms and SqlParameters. Build then splices them into a template with string.Format: {0}
 * receives the WHERE clause, {1} the ORDER BY clause and {2} the joins. The metadata definitions
 * passed to the constructor resolve filter and ordering names to schemas. Each schema's
 * DatabaseColumnName chooses the column to compare or sort. Parameter names carry the filter's
 * position or the ordering number, so several conditions of one kind get distinct names. State
 * only grows, so each instance serves one query, and Build belongs after all Add calls.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.Model;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Values;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    internal class GetAllQueryBuilder
    {
        private IEnumerable<GM_MetadataDefinition> _metadataDefinitions;

        public GetAllQueryBuilder(IEnumerable<GM_MetadataDefinition> metadataDefinitions)
        {
            _metadataDefinitions = metadataDefinitions;
        }

        /// <summary>
        /// GetSqlParameters returns this same list rather than a copy, so parameters added after
        /// that call still appear in it.
        /// </summary>
        public List<SqlParameter> _sqlParameters = new List<SqlParameter>();
        private List<string> _whereStatements = new List<string>();
        private List<string> _orderByStatements = new List<string>();
        private List<string> _joinStatements = new List<string>();

        public IEnumerable<SqlParameter> GetSqlParameters()
        {
            return _sqlParameters;
        }

        /// <summary>
        /// Adds `item.Deleted = 0` on every call, including when there are no filters. Each parsed
        /// filter is then handled in one of three ways: as an item id, as a resource name or JSON
        /// data path, or as a metadata name resolved through the definitions. An unrecognised
        /// filter throws.
        /// </summary>
        public void AddFilters(IEnumerable<string> filters)
        {
            _whereStatements.Add("item.Deleted = 0");

            var finalFilters = GetAllFilterParser.Parse(filters).ToList();

            foreach (var filter in finalFilters)
            {
                // The index is the filter's position in the parsed list and suffixes its parameter
                // names. For example, a third filter on id yields @itemFilter2.
                var index = finalFilters.IndexOf(filter);

                if (filter.Name.ToLower() == "id")
                {
                    int result;

                    // The value must parse as an int; otherwise an Exception carrying the filter
                    // text is thrown. For example, value "42" adds `(item.id <operator>
                    // @itemFilter0)` with parameter 42.
                    if (int.TryParse(filter.Value, out result))
                    {
                        _whereStatements.Add(string.Format("(item.id {1} @itemFilter{0})", index, filter.Operator));
                        _sqlParameters.Add(new SqlParameter($"@itemFilter{index}", int.Parse(filter.Value)));
                    }
                    else
                    {
                        throw new Exception($"Invalid filter '{filter}'");
                    }
                }
                else if (filter.Name.ToLower().StartsWith("resources/"))
                {
                    if (filter.Name.ToLower().Equals("resources/name"))
                    {
                        _whereStatements.Add(string.Format("res.Name {0} @resourceFilterName{1}",
                        filter.Operator,
                        index));

                        _sqlParameters.Add(new SqlParameter($"@resourceFilterName{index}", filter.Value));
                    }
                    else if(filter.Name.ToLower().Contains("/data/"))
                    {
                        // For example, `resources/data/Owner/Name` is lowercased to the path parts
                        // owner and name, giving `$.owner.name`. Both the path and res.Data are
                        // lowercased, so JSON keys match regardless of their case.
                        var path = filter.Name.ToLower().Replace("resources/data/", "").Split('/');
                        var jsonPath = "$." + path.Aggregate((a, b) => a + "." + b);

                        _whereStatements.Add(string.Format("JSON_VALUE(LOWER(res.Data), @resourceFilterPath{0}) {1} @resourceFilterValue{2}",
                        index,
                        filter.Operator,
                        index));

                        _sqlParameters.Add(new SqlParameter($"@resourceFilterPath{index}", jsonPath));
                        _sqlParameters.Add(new SqlParameter($"@resourceFilterValue{index}", filter.Value));
                    }
                    else
                    {
                        throw new InvalidFilterException(filter.Name);
                    }
                }
                else
                {

                    var groupFilter = string.Empty;

                    // For example, `Status/Label` splits into name "status" and group "label".
                    // filter.Name is overwritten with the first part, which is then used for the
                    // definition lookup and the @metadataName parameter; any parts after the
                    // second are ignored.
                    if (filter.Name.ToLower().Contains("/"))
                    {
                        var nameParts = filter.Name.ToLower().Split('/');

                        filter.Name = nameParts[0];
                        groupFilter = nameParts[1];
                    }

                    // SingleOrDefault throws if two definitions share this name when case is
                    // ignored. It returns null, leading to InvalidFilterException, when none does.
                    var definition = _metadataDefinitions.SingleOrDefault(x => x.MetadataName.ToLower() == filter.Name.ToLower());

                    if (definition == null)
                    {
                        throw new InvalidFilterException(filter.Name);
                    }

                    var schema = SchemaParser.Parse(definition.Schema);

                    // The literal value text "null" is written into the SQL instead of being
                    // bound. Only the @metadataName parameter is added in this case.
                    if (filter.Value == "null")
                    {
                        _whereStatements.Add(string.Format("(metadataDefinition.MetadataName = @metadataName{0} AND metadata.{1} {2} {3})",
                        index,
                        schema.DatabaseColumnName,
                        filter.Operator,
                        filter.Value));

                        _sqlParameters.Add(new SqlParameter($"@metadataName{index}", filter.Name));
                    }
                    else
                    {
                        if (schema is TaxonomySchema taxonomySchema)
                        {
                            // The taxonomy schema receives the group part before its
                            // DatabaseColumnName is read for the condition below.
                            taxonomySchema.ModifyFilterName(groupFilter);
                        }
                        if (schema is PrincipalSchema)
                        {
                            // For these four group names, the condition keeps metadata rows whose
                            // column value is among the PrincipalIDs in the Principal table
                            // matching the group column. For example, owner/email adds
                            // `metadata.<column> IN(SELECT PrincipalID FROM Principal WHERE email
                            // <operator> @metadataValue3)`. Any other group, including none,
                            // compares the metadata column directly.
                            if (groupFilter.ToLower().Equals("loginname") ||
                                groupFilter.ToLower().Equals("displayname") ||
                                groupFilter.ToLower().Equals("email") ||
                                groupFilter.ToLower().Equals("groupid"))
                            {                              
                                _whereStatements.Add(string.Format("(metadataDefinition.MetadataName = @metadataName{0} AND metadata.{1} IN(SELECT PrincipalID FROM Principal WHERE {2} {3} @metadataValue{4}))",
                                index,
                                schema.DatabaseColumnName,
                                groupFilter,
                                filter.Operator,
                                index)); 
                            }
                            else
                            {
                                _whereStatements.Add(string.Format("(metadataDefinition.MetadataName = @metadataName{0} AND metadata.{1} {2} @metadataValue{3})",
                                index,
                                schema.DatabaseColumnName,
                                filter.Operator,
                                index));
                            }
                        }
                        else
                        {
                            _whereStatements.Add(string.Format("(metadataDefinition.MetadataName = @metadataName{0} AND metadata.{1} {2} @metadataValue{3})",
                            index,
                            schema.DatabaseColumnName,
                            filter.Operator,
                            index));
                        }

                        _sqlParameters.Add(new SqlParameter($"@metadataName{index}", filter.Name));

                        // The value is converted through the schema's GetValueObject, so the
                        // parameter carries that schema's value type rather than the raw filter
                        // string.
                        _sqlParameters.Add(new SqlParameter($"@metadataValue{index}", schema.GetValueObject(filter.Value)));
                    }
                }
            }
        }

        /// <summary>
        /// Blank or null input adds nothing. Otherwise, quotes and spaces are trimmed from both
        /// ends and each * becomes %, so "\"budget*\"" is matched with LIKE 'budget%'. Without a *,
        /// the LIKE acts as an exact match.
        /// </summary>
        public void AddFreetext(string freetext)
        {
            if (!string.IsNullOrWhiteSpace(freetext))
            {
                freetext = freetext.Trim("\" ".ToCharArray());

                _whereStatements.Add("(metadata.ValueText LIKE @freetextValue)");
                _sqlParameters.Add(new SqlParameter("@freetextValue", freetext.Replace("*", "%")));
            }
        }

        /// <summary>
        /// Conditions are joined with AND, ordering terms with commas and joins with spaces; an
        /// empty list gives an empty string for its slot. Literal braces in the template must be
        /// doubled for string.Format.
        /// </summary>
        internal string Build(string cachedSqlScript)
        {
            var where = string.Empty;
            if (_whereStatements.Any())
            {
                where = " WHERE " + _whereStatements.Aggregate((a, b) => a + " AND " + b);
            }

            var orderBy = string.Empty;
            if (_orderByStatements.Any())
            {
                orderBy = " ORDER BY " + _orderByStatements.Aggregate((a, b) => a + ", " + b);
            }

            var joins = string.Empty;
            if (_joinStatements.Any())
            {
                joins = _joinStatements.Aggregate((a, b) => a + " " + b);
            }

            return string.Format(cachedSqlScript, where, orderBy, joins);
        }

        /// <summary>
        /// Both parameters are always added and the values are not validated.
        /// </summary>
        internal void AddSkipAndTake(int skip, int take)
        {
            _sqlParameters.Add(new SqlParameter("@Skip", skip));
            _sqlParameters.Add(new SqlParameter("@Take", take));
        }

        /// <summary>
        /// Accepts comma-separated fields, each a definition name optionally followed by asc or
        /// desc. Quotes are removed, and the text is trimmed and lowercased. For example, `Title
        /// desc, Priority` joins metadataForOrdering0 sorted desc and metadataForOrdering1 sorted
        /// asc. An unknown name throws an Exception carrying the field as given.
        /// </summary>
        internal void AddOrderBy(string orderByInput)
        {
            // If no orderBy input just return
            if (string.IsNullOrEmpty(orderByInput))
            {
                return;
            }

            var orderByFields = orderByInput.Contains(',') ? orderByInput.Split(',') : new[] { orderByInput };

            foreach (var orderByField in orderByFields)
            {

                var direction = "asc";

                var metadataName = string.Empty;

                // Lowercasing here means the direction suffix and the definition lookup below are
                // both case-insensitive.
                var check = orderByField.Replace("\"", "").Trim(' ').ToLower();

                if (check.EndsWith(" desc"))
                {
                    direction = "desc";
                    metadataName = check.Replace(" desc", "");
                }
                else if (check.EndsWith(" asc"))
                {
                    direction = "asc";
                    metadataName = check.Replace(" asc", "");
                }
                else
                {
                    // default is ASC
                    direction = "asc";
                    metadataName = check;
                }

                var definition = _metadataDefinitions.FirstOrDefault(x => x.MetadataName.ToLower() == metadataName);
                if (definition is null)
                {
                    throw new Exception($"Invalid order by '{orderByField}'");
                }

                // The Count is read before this field's ORDER BY term is added. The join alias,
                // its name parameter and the ORDER BY term therefore all share the same number,
                // starting at 0.
                _joinStatements.Add(string.Format(
                    "LEFT JOIN GM_Metadata as metadataForOrdering{0} ON metadataForOrdering{1}.ItemId = item.Id AND metadataForOrdering{2}.MetadataName = @metadataForOrdering{3}Name",
                    _orderByStatements.Count(),
                    _orderByStatements.Count(),
                    _orderByStatements.Count(),
                    _orderByStatements.Count()
                ));

                _sqlParameters.Add(new SqlParameter($"metadataForOrdering{_orderByStatements.Count()}Name", metadataName));

                var schema = SchemaParser.Parse(definition.Schema);

                // A checkbox column is converted to int inside MAX; other schema types apply MAX
                // to the column as it is.
                if (schema.Type == "checkbox")
                {
                    _orderByStatements.Add(string.Format(
                            "MAX(CONVERT(int,metadataForOrdering{0}.{1})) ",
                            _orderByStatements.Count(),
                            schema.DatabaseColumnName) + direction
                            );
                }
                else
                {
                    _orderByStatements.Add(string.Format(
                            "MAX(metadataForOrdering{0}.{1}) ",
                            _orderByStatements.Count(),
                            schema.DatabaseColumnName) + direction
                            );
                }
            }
        }
    }
}
