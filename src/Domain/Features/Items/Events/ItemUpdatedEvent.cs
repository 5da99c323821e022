/*
 * Payload for an updated item that reports changes as before-and-after pairs: each metadata entry
 * holds old and new values, and each resource entry holds old and new data. The item id, type, and
 * creation and modification details match the other item events. SchemaExample returns a
 * hand-written JSON sample of the update shape.
 */
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.Model.Model;
using GovernMetadata.Model.Resources;
using System;
using System.Collections.Generic;



namespace GovernMetadata.BLL.V1.Domain.Features.Items.Events
{
    public class ItemUpdatedEvent : IEvent
    {
        public int ItemId { get; set; }
        public ItemTypeDto ItemType { get; set; }
        /// <summary>
        /// Concrete List types, unlike the IEnumerable used by the other item events, so callers
        /// can Add changes directly; both start empty.
        /// </summary>
        public List<MetadataUpdateDto> Metadata { get; set; } = new List<MetadataUpdateDto>();
        public List<ResourceUpdatedDto> Resources { get; set; } = new List<ResourceUpdatedDto>();

        public DateTimeOffset Created { get; set; }

        public Principal CreatedBy { get; set; }

        public DateTimeOffset? Modified { get; set; }

        public Principal ModifiedBy { get; set; }

        /// <summary>
        /// Not marked JsonIgnore, so Json.NET serialization of this event includes the sample
        /// string as a property.
        /// </summary>
        public string SchemaExample
        {
            get
            {
                return @"{
                    ""itemId"": 0,
                    ""metadata"": [
                        {
                            ""internalName"": ""string"",
                            ""newValue"": {},
                            ""oldValue"": {}
                        }
                    ],
                    ""resources"": [
                        {
                            ""name"": ""string"",
                            ""newData"": {},
                            ""oldData"": {}
                        }
                    ],
                    ""created"": ""2019-11-04T07:49:17.039Z"",
                    ""createdBy"": {
                        ""principalID"": 0,
                        ""type"": 0,
                        ""displayName"": ""string"",
                        ""groupId"": ""string"",
                        ""loginName"": ""string"",
                        ""email"": ""string""
                    },
                    ""modified"": ""2019-11-04T07:49:17.039Z"",
                    ""modifiedBy"": {
                        ""principalID"": 0,
                        ""type"": 0,
                        ""displayName"": ""string"",
                        ""groupId"": ""string"",
                        ""loginName"": ""string"",
                        ""email"": ""string""
                    }
                }";
            }
        }

        /// <summary>
        /// A separate nested type from the ItemTypeDto of the other events, with the same Id and
        /// Name members.
        /// </summary>
        public class ItemTypeDto
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Values are dynamic, so each side may hold any runtime type and the two need not match.
        /// </summary>
        public class MetadataUpdateDto
        {
            public string InternalName { get; set; }

            public dynamic OldValue { get; set; }

            public dynamic NewValue { get; set; }
        }

        /// <summary>
        /// Before and after states of a resource, both typed as IResourceData.
        /// </summary>
        public class ResourceUpdatedDto
        {
            public string Name { get; set; }

            public IResourceData OldData { get; set; }

            public IResourceData NewData { get; set; }
        }
    }
}
