using System;
using System.Collections.Generic;
using System.Linq;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    public abstract class SchemaBase : ISchema
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public bool Required { get; set; }
        public JToken Defaultvalue { get; set; }
        public string HelpText { get; set; }
        public string Placeholder { get; set; }
        public string Regex { get; set; }
        public string RegexErrorMessage { get; set; }

        [JsonIgnore]
        public string DatabaseColumnName { get; protected set; }

        /// <summary>
        /// A known type, a label, a regex that compiles and a default that fits the type.
        /// </summary>
        public bool IsValidSchema()
        {
            if (Type == null || !SchemaParser.GetSchemaTypes().Contains(Type) || string.IsNullOrWhiteSpace(Label))
                return false;

            try
            {
                if (!string.IsNullOrEmpty(Regex))
                    new System.Text.RegularExpressions.Regex(Regex);
                ToMetadata(Defaultvalue).ToList();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual object GetDefaultValue()
        {
            return Defaultvalue;
        }

        public abstract object GetValueObject(MetadataValue value);

        public virtual object GetValueObject(string filterValue)
        {
            return filterValue;
        }

        /// <summary>The rows that hold the value, with only their value columns set.</summary>
        internal abstract IEnumerable<GM_Metadata> ToMetadata(JToken value);

        internal static JToken ToToken(object value)
        {
            return value == null ? null : value as JToken ?? JToken.FromObject(value);
        }

        protected static bool IsNull(JToken value)
        {
            return value == null || value.Type == JTokenType.Null;
        }

        /// <summary>The elements of a list value; a single element counts as a list of one.</summary>
        protected static IEnumerable<JToken> AsList(JToken value)
        {
            return IsNull(value) ? Enumerable.Empty<JToken>() : value as JArray ?? (IEnumerable<JToken>)new[] { value };
        }
    }
}
