using System;
using System.Collections.Generic;
using System.Linq;
using GovernMetadata.Model.Values;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Metadata.Schemas
{
    /// <summary>
    /// A list of terms, one row per term: the term's id in ValueTermId, its label in ValueText.
    /// </summary>
    public class TaxonomySchema : SchemaBase
    {
        public TaxonomySchema()
        {
            DatabaseColumnName = "ValueText";
        }

        public class Term
        {
            public Guid Id { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Chooses the part of a term that a filter such as "field/id" compares: "id" compares the
        /// term's id, anything else its label.
        /// </summary>
        public void ModifyFilterName(string groupFilter)
        {
            DatabaseColumnName = groupFilter == "id" ? "ValueTermId" : "ValueText";
        }

        public override object GetValueObject(MetadataValue value)
        {
            return new Term { Id = value.ValueTermId ?? Guid.Empty, Label = value.ValueText };
        }

        public override object GetValueObject(string filterValue)
        {
            return DatabaseColumnName == "ValueTermId" ? (object)Guid.Parse(filterValue) : filterValue;
        }

        internal override IEnumerable<GM_Metadata> ToMetadata(JToken value)
        {
            return AsList(value).Select(x => x.ToObject<Term>()).Select(term => new GM_Metadata { ValueTermId = term.Id, ValueText = term.Label });
        }
    }
}
