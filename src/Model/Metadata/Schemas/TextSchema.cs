/*
 * A single text value kept in ValueText. Filters compare the raw text, since it inherits the base
 * GetValueObject(string).
 */
using System.Collections.Generic;
using GovernMetadata.Model.Values;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    public class TextSchema : SchemaBase
    {
        public TextSchema()
        {
            DatabaseColumnName = "ValueText";
        }

        public override object GetValueObject(MetadataValue value)
        {
            return value.ValueText;
        }

        internal override IEnumerable<GM_Metadata> ToMetadata(JToken value)
        {
            // Always gives one row. An object or array token makes the string cast throw, which
            // fails IsValidSchema.
            yield return new GM_Metadata { ValueText = IsNull(value) ? null : (string)value };
        }
    }
}
