/*
 * Links an item type to a metadata definition by both ids, with SortOrder giving the definition's
 * place. Both navigation properties are left out of JSON.
 */
using Newtonsoft.Json;

namespace GovernMetadata.Model
{
    public class GM_ItemTypeMetadataDefinitionBinding
    {
        public int Id { get; set; }
        public int ItemTypeId { get; set; }
        [JsonIgnore]
        public virtual GM_ItemType ItemType { get; set; }
        public int MetadataDefinitionId { get; set; }
        [JsonIgnore]
        public virtual GM_MetadataDefinition MetadataDefinition { get; set; }
        public int SortOrder { get; set; }
    }
}
