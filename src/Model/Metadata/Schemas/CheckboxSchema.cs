/*
 * A single boolean value stored in ValueBool. It defaults to false, and filters parse their text
 * as a boolean.
 */
using System.Collections.Generic;
using GovernMetadata.Model.Values;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    public class CheckboxSchema : SchemaBase
    {
        public CheckboxSchema()
        {
            // Filters and reads use the boolean column.
            DatabaseColumnName = "ValueBool";
        }

        /// <summary>Unchecked unless the schema sets a default.</summary>
        public override object GetDefaultValue()
        {
            // A missing or JSON-null default means unchecked, so a new form shows false.
            return IsNull(Defaultvalue) ? (object)false : Defaultvalue;
        }

        public override object GetValueObject(MetadataValue value)
        {
            return value.ValueBool;
        }

        public override object GetValueObject(string filterValue)
        {
            // bool.Parse accepts "true" or "false" in any case and throws a FormatException for
            // other text.
            return bool.Parse(filterValue);
        }

        internal override IEnumerable<GM_Metadata> ToMetadata(JToken value)
        {
            // Always gives one row, with a null ValueBool for a null value. A token that cannot
            // convert to bool makes the cast throw, which is how IsValidSchema rejects a bad
            // default.
            yield return new GM_Metadata { ValueBool = IsNull(value) ? null : (bool?)value };
        }
    }
}
