/*
 * Payload raised when an item is created, carrying the item id, its type, its metadata and
 * resource values, and who created or last changed it. When GenericEventHandler handles it, the
 * object is serialized to JSON for HTTP posting and for history rows. SchemaExample gives a
 * hand-written JSON sample of that shape.
 */
using GovernMetadata.BLL.V1.Domain.Features.Items.Dto;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.Model.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;



namespace GovernMetadata.BLL.V1.Domain.Features.Items.Events
{
    public class ItemCreatedEvent : IEvent
    {
        public int ItemId { get; set; }

        public ItemTypeDto ItemType { get; set; }

        /// <summary>
        /// Default empty lists mean an event built without metadata or resources serializes them as
        /// [] instead of null.
        /// </summary>
        public IEnumerable<MetadataDto> Metadata { get; set; } = new List<MetadataDto>();

        public IEnumerable<ResourceDto> Resources { get; set; } = new List<ResourceDto>();

        public DateTimeOffset Created { get; set; }

        public Principal CreatedBy { get; set; }

        /// <summary>
        /// Nullable, unlike Created, so it can be absent.
        /// </summary>
        public DateTimeOffset? Modified { get; set; }

        public Principal ModifiedBy { get; set; }

        /// <summary>
        /// JsonIgnore keeps this sample text out of Json.NET output for the event itself.
        /// </summary>
        [JsonIgnore]
        public string SchemaExample
        {
            get
            {
                return @"{
                    ""itemId"": 0,
                    ""metadata"": [
                    {
                        ""internalName"": ""string"",
                        ""value"": {}
                    }
                    ],
                    ""resources"": [
                    {
                        ""name"": ""string"",
                        ""data"": {}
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
        /// A nested type, so each event class has its own distinct ItemTypeDto even though the
        /// shapes match.
        /// </summary>
        public class ItemTypeDto
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }
    }
}
