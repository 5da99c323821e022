using System;
using System.Collections.Generic;
using GovernMetadata.Model.Definitions;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    public static class SchemaParser
    {
        private static readonly Dictionary<string, Type> SchemaTypes = new Dictionary<string, Type>
        {
            { "text", typeof(TextSchema) },
            { "checkbox", typeof(CheckboxSchema) },
            { "taxonomy", typeof(TaxonomySchema) },
            { "principal", typeof(PrincipalSchema) }
        };

        /// <summary>
        /// Builds the schema class of the JSON's type; an unknown or missing type gives a text
        /// schema that keeps the type and is not valid.
        /// </summary>
        public static ISchema Parse(string json)
        {
            var schema = JToken.Parse(json) as JObject ?? new JObject();
            var type = schema.GetValue("type", StringComparison.OrdinalIgnoreCase)?.ToString();
            return (ISchema)schema.ToObject(type != null && SchemaTypes.TryGetValue(type, out var schemaType) ? schemaType : typeof(TextSchema));
        }

        public static IEnumerable<string> GetSchemaTypes()
        {
            return SchemaTypes.Keys;
        }
    }
}
