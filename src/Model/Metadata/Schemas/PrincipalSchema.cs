using System.Collections.Generic;
using System.Linq;
using GovernMetadata.Model.Model;
using GovernMetadata.Model.Values;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    /// <summary>
    /// A list of principals, one row per principal, each holding the principal's id.
    /// </summary>
    public class PrincipalSchema : SchemaBase
    {
        public PrincipalSchema()
        {
            DatabaseColumnName = "ValuePrincipalId";
        }

        public override object GetValueObject(MetadataValue value)
        {
            return value.ValuePrincipalId;
        }

        /// <summary>A principal id, or the text that a filter such as "field/loginname" compares.</summary>
        public override object GetValueObject(string filterValue)
        {
            return int.TryParse(filterValue, out var principalId) ? (object)principalId : filterValue;
        }

        internal override IEnumerable<GM_Metadata> ToMetadata(JToken value)
        {
            return AsList(value).Select(x => new GM_Metadata { ValuePrincipalId = x is JObject principal ? principal.ToObject<Principal>().PrincipalID : (int)x });
        }
    }
}
