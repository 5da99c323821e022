using System;
using Newtonsoft.Json;

namespace GovernMetadata.Model
{
    /// <summary>
    /// One value of an item's metadata; a schema type keeps its value in the column that its
    /// DatabaseColumnName names.
    /// </summary>
    public class GM_Metadata
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string MetadataName { get; set; }
        public int MetadataDefinitionId { get; set; }
        [JsonIgnore]
        public virtual GM_MetadataDefinition MetadataDefinition { get; set; }
        public string ValueText { get; set; }
        public bool? ValueBool { get; set; }
        public Guid? ValueTermId { get; set; }
        public int? ValuePrincipalId { get; set; }
    }
}
