/*
 * An item of one item type, with creation and change audit fields, a soft-delete flag and child
 * collections of metadata rows, resources and history. Create starts a new item, AddMetadata turns
 * a value into rows through the definition's schema, and AddResource stores resource data as JSON.
 * The navigation properties are JsonIgnored, so serializing an item gives only its scalar columns.
 */
using System;
using System.Collections.Generic;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using Newtonsoft.Json;

namespace GovernMetadata.Model
{
    public class GM_Item
    {
        /// <summary>
        /// The collections start empty so that AddMetadata and AddResource can add to a new item.
        /// </summary>
        public GM_Item()
        {
            Metadata = new List<GM_Metadata>();
            Resources = new List<GM_Resource>();
            ItemHistory = new List<GM_ItemHistory>();
        }

        public int Id { get; set; }
        public int ItemTypeId { get; set; }
        [JsonIgnore]
        public virtual GM_ItemType ItemType { get; set; }
        public DateTimeOffset Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public int? ModifiedBy { get; set; }
        public bool Deleted { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_Metadata> Metadata { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_Resource> Resources { get; set; }
        [JsonIgnore]
        public virtual ICollection<GM_ItemHistory> ItemHistory { get; set; }

        /// <summary>
        /// Only the navigation property is set, not ItemTypeId. Created is the current UTC time,
        /// and Modified and ModifiedBy stay null.
        /// </summary>
        public static GM_Item Create(GM_ItemType itemType, int principalId)
        {
            return new GM_Item
            {
                ItemType = itemType,
                Created = DateTimeOffset.UtcNow,
                CreatedBy = principalId
            };
        }

        /// <summary>
        /// Adds the value as rows of the definition's schema type: one for a text or checkbox,
        /// one per term or principal of a list.
        /// </summary>
        public void AddMetadata(GM_MetadataDefinition definition, object value)
        {
            // The cast is needed because ToMetadata is declared on SchemaBase, not on ISchema.
            // Every type in SchemaParser's map derives from SchemaBase.
            var schema = (SchemaBase)SchemaParser.Parse(definition.Schema);
            // The number of rows depends on the schema. A taxonomy value of two terms gives two
            // rows, a null list value gives none, and a null text value gives one row whose
            // ValueText is null.
            foreach (var metadata in schema.ToMetadata(SchemaBase.ToToken(value)))
            {
                // ToMetadata sets only the value columns, so the name and definition are filled in
                // here.
                metadata.MetadataName = definition.MetadataName;
                metadata.MetadataDefinition = definition;
                Metadata.Add(metadata);
            }
        }

        public void AddResource(string name, IResourceData resourceData)
        {
            // Through ResourceDataConverter, Data becomes the resource's own JSON, or the text
            // "null" when it has no data.
            Resources.Add(new GM_Resource
            {
                Name = name,
                Data = JsonConvert.SerializeObject(resourceData)
            });
        }
    }
}
