/*
 * A named type of items that owns its items, its event registrations and its bindings to metadata
 * definitions. Create sets only the name, since the database assigns Id. The three collections are
 * JsonIgnored, so serializing a type gives just its id and name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GovernMetadata.Model
{
    public class GM_ItemType
    {
        /// <summary>
        /// The collections start empty so that children can be added to a new type before it is
        /// saved.
        /// </summary>
        public GM_ItemType()
        {
            Items = new List<GM_Item>();
            EventRegistrations = new List<GM_EventRegistration>();
            MetadataDefinitionBindings = new List<GM_ItemTypeMetadataDefinitionBinding>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_Item> Items { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_EventRegistration> EventRegistrations { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_ItemTypeMetadataDefinitionBinding> MetadataDefinitionBindings { get; set; }

        public static GM_ItemType Create(string name)
        {
            return new GM_ItemType { Name = name };
        }
    }
}
