/*
 * A named metadata definition whose Schema column holds the JSON of a schema object, plus a
 * soft-delete flag. GM_Item.AddMetadata parses that text back through SchemaParser to turn values
 * into rows, so the stored JSON must carry a "type" that SchemaParser knows.
 */
using System.Collections.Generic;
using GovernMetadata.Model.Definitions;
using Newtonsoft.Json;

namespace GovernMetadata.Model
{
    public class GM_MetadataDefinition
    {
        public GM_MetadataDefinition()
        {
            ItemTypeMetadataDefinitionBindings = new List<GM_ItemTypeMetadataDefinitionBinding>();
        }

        public int Id { get; set; }
        public string MetadataName { get; set; }
        public string Schema { get; set; }
        public bool Deleted { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_ItemTypeMetadataDefinitionBinding> ItemTypeMetadataDefinitionBindings { get; set; }

        /// <summary>
        /// The schema is stored as serialized JSON text, and Deleted stays false.
        /// </summary>
        public static GM_MetadataDefinition Create(string name, ISchema schema)
        {
            return new GM_MetadataDefinition
            {
                MetadataName = name,
                Schema = JsonConvert.SerializeObject(schema)
            };
        }
    }
}
