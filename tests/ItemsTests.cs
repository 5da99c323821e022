/*
 * Tests creating, updating and deleting items, checked through the event data that DoNothing
 * registrations record in their history. xUnit makes a new instance for each test method, so each
 * test gets a fresh item type with four bound definitions: text with a default, checkbox, taxonomy
 * and principal. The internal names of these definitions are kept in fields and used as metadata
 * keys. Refusals are checked by exception name and by the type's ItemCount.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GovernMetadata.Tests
{
    public class ItemsTests
    {
        /// <summary>
        /// Term ids for the taxonomy values sent with labels in the create test.
        /// </summary>
        private const string Finance = "6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11";
        private const string Legal = "1b2c3d4e-0000-4000-8000-000000000001";

        /// <summary>
        /// Field initializers run before the constructor body, so Bind can use the type's id.
        /// </summary>
        private readonly int _itemTypeId = Api.CreateItemType();
        private readonly string _code;
        private readonly string _approved;
        private readonly string _topic;
        private readonly string _owner;

        public ItemsTests()
        {
            string Bind(object schema)
            {
                var definition = Api.CreateDefinition(schema);
                Api.Post($"itemtypes/{_itemTypeId}/metadatadefinitions", new { metadataId = definition.Id });
                // The internal name is returned because item metadata is keyed by internalName.
                return definition.Name;
            }

            // The default "none" is filled in whenever an item gets no Code value.
            _code = Bind(new { type = "text", label = "Code", defaultvalue = "none" });
            _approved = Bind(new { type = "checkbox", label = "Approved" });
            _topic = Bind(new { type = "taxonomy", label = "Topic" });
            _owner = Bind(new { type = "principal", label = "Owner" });
        }

        private JToken LastEvent(string eventName)
        {
            // Single requires one registration per event, so each test makes at most one per
            // event.
            var registration = (int)Api.Get($"itemtypes/{_itemTypeId}/eventregistrations").Single(x => (string)x["EventName"] == eventName)["Id"];
            // History is newest first, so First is the latest run.
            return Api.History(_itemTypeId, registration).First()["EventData"];
        }

        /// <summary>
        /// Multi-valued fields give one Metadata entry per value, so owner [1,2] yields two entries
        /// and an empty taxonomy yields none.
        /// </summary>
        private static JToken Values(JToken eventData, string name) => new JArray(eventData["Metadata"].Where(x => (string)x["InternalName"] == name).Select(x => x["Value"]));

        [Fact]
        public void Create_stores_the_values_fills_defaults_and_fires_ItemCreatedEvent()
        {
            Api.CreateRegistration(_itemTypeId, "ItemCreatedEvent", new { action = "DoNothing" });
            var topics = new[] { new { id = Finance, label = "Finance" }, new { id = Legal, label = "Legal" } };

            var full = (int)Api.Post("items", new
            {
                itemTypeId = _itemTypeId,
                metadata = new object[] { new { internalName = _approved, value = true }, new { internalName = _topic, value = topics }, new { internalName = _owner, value = new[] { 1, 2 } } },
                resources = new[] { new { name = "document", data = new { url = "https://example.test/a", pages = 3 } } }
            })["Id"];
            var created = LastEvent("ItemCreatedEvent");

            Assert.Equal(full, (int)created["ItemId"]);
            // Code was not sent, so the default appears.
            Assert.Equal("none", (string)Values(created, _code).Single());
            Assert.True((bool)Values(created, _approved).Single());
            // Terms come back as objects whose label key is Label, not label as sent.
            Assert.Equal(new[] { "Finance", "Legal" }, Values(created, _topic).Select(x => (string)x["Label"]));
            Assert.Equal(new[] { 1, 2 }, Values(created, _owner).Select(x => (int)x));
            // Resource data keeps its keys as sent, so "pages" stays lower case.
            Assert.Equal(3, (int)created["Resources"].Single()["Data"]["pages"]);
            Assert.Equal("admin@example.test", (string)created["CreatedBy"]["LoginName"]);

            Api.Post("items", new { itemTypeId = _itemTypeId });
            var empty = LastEvent("ItemCreatedEvent");

            Assert.Equal("none", (string)Values(empty, _code).Single());
            // An unset checkbox reads as false, not as missing.
            Assert.False((bool)Values(empty, _approved).Single());
            Assert.Empty(Values(empty, _topic));
            Assert.Empty(empty["Resources"]);
        }

        [Fact]
        public void Create_refuses_a_value_given_twice_an_invalid_resource_and_an_unknown_type()
        {
            Assert.StartsWith("MultipleMetadataException:", Api.Refused(HttpMethod.Post, "items", new { itemTypeId = _itemTypeId, metadata = new[] { new { internalName = _code, value = "a" }, new { internalName = _code, value = "b" } } }));
            // Resource data that is a string but not JSON is refused.
            Assert.StartsWith("InvalidResourceException:", Api.Refused(HttpMethod.Post, "items", new { itemTypeId = _itemTypeId, resources = new[] { new { name = "document", data = "no json" } } }));
            Assert.StartsWith("ItemTypeNotFoundException:", Api.Refused(HttpMethod.Post, "items", new { itemTypeId = 999999 }));
            // None of the refused creations left an item behind.
            Assert.Equal(0, (int)Api.Get($"itemtypes/{_itemTypeId}")["ItemCount"]);
        }

        [Fact]
        public void Update_replaces_values_and_resources_and_fires_ItemUpdatedEvent()
        {
            Api.CreateRegistration(_itemTypeId, "ItemUpdatedEvent", new { action = "DoNothing" });
            var itemId = (int)Api.Post("items", new
            {
                itemTypeId = _itemTypeId,
                metadata = new[] { new { internalName = _owner, value = new[] { 1 } } },
                resources = new[] { new { name = "document", data = new { url = "https://example.test/a" } } }
            })["Id"];

            Api.Put($"items/{itemId}", new
            {
                metadata = new object[] { new { internalName = _code, value = "P-7" }, new { internalName = _owner, value = new[] { new { principalID = 2 } } } },
                resources = new[] { new { name = "document", data = "{\"url\":\"https://example.test/b\"}" } }
            });
            Api.Put($"items/{itemId}", new { metadata = new[] { new { internalName = _code, value = "P-8" } } });

            var updated = LastEvent("ItemUpdatedEvent");
            // Only changed fields are listed: owner was not sent, so Code is the single entry,
            // holding the previous value P-7.
            Assert.Equal("P-7", (string)updated["Metadata"].Single()["OldValue"]);
            Assert.Equal("P-8", (string)updated["Metadata"].Single()["NewValue"]);
            // Last is the oldest run, which belongs to the first update.
            var first = Api.History(_itemTypeId, (int)Api.Get($"itemtypes/{_itemTypeId}/eventregistrations").Single()["Id"]).Last()["EventData"];
            // Old and new values are strings, and the default "none" counts as Code's old value,
            // so the entries read none to P-7 and 1 to 2.
            Assert.Equal(new[] { "none", "1" }, first["Metadata"].Select(x => (string)x["OldValue"]));
            Assert.Equal(new[] { "P-7", "2" }, first["Metadata"].Select(x => (string)x["NewValue"]));
            // OldData and NewData hold the resource's data as parsed objects.
            Assert.Equal("https://example.test/a", (string)first["Resources"].Single()["OldData"]["url"]);
            Assert.Equal("https://example.test/b", (string)first["Resources"].Single()["NewData"]["url"]);
            Assert.Equal("admin@example.test", (string)updated["ModifiedBy"]["LoginName"]);
        }

        [Fact]
        public void Update_refuses_a_resource_the_item_lacks_and_a_definition_its_type_lacks()
        {
            var itemId = (int)Api.Post("items", new { itemTypeId = _itemTypeId })["Id"];
            var unbound = Api.CreateDefinition(new { type = "text", label = "Text" }).Name;

            // The item was made without resources, so updating "document" finds no resource.
            Assert.StartsWith("ResourceNotFoundException:", Api.Refused(HttpMethod.Put, $"items/{itemId}", new { resources = new[] { new { name = "document", data = new { a = 1 } } } }));
            // Array data is refused as invalid even for a resource the item lacks, so data is
            // checked before existence.
            Assert.StartsWith("InvalidResourceException:", Api.Refused(HttpMethod.Put, $"items/{itemId}", new { resources = new[] { new { name = "document", data = new[] { 1 } } } }));
            // The definition exists but is not bound to this type.
            Assert.StartsWith("MetadataDefinitionNotFoundException:", Api.Refused(HttpMethod.Put, $"items/{itemId}", new { metadata = new[] { new { internalName = unbound, value = "x" } } }));
            Assert.StartsWith("ItemNotFoundException:", Api.Refused(HttpMethod.Put, "items/999999", new { }));
        }

        [Fact]
        public void Delete_marks_the_item_deleted_and_fires_ItemDeletedEvent()
        {
            Api.CreateRegistration(_itemTypeId, "ItemDeletedEvent", new { action = "DoNothing" });
            var itemId = (int)Api.Post("items", new { itemTypeId = _itemTypeId, metadata = new[] { new { internalName = _code, value = "P-9" } } })["Id"];

            Api.Delete($"items/{itemId}");

            var deleted = LastEvent("ItemDeletedEvent");
            Assert.Equal(itemId, (int)deleted["ItemId"]);
            Assert.Equal("P-9", (string)Values(deleted, _code).Single());
            // The delete event also carries a Modified stamp.
            Assert.NotNull(deleted["Modified"]);
            // A deleted item is not found for a second delete or an update, although its type
            // still counts it.
            Assert.StartsWith("ItemNotFoundException:", Api.Refused(HttpMethod.Delete, $"items/{itemId}"));
            Assert.StartsWith("ItemNotFoundException:", Api.Refused(HttpMethod.Put, $"items/{itemId}", new { }));
        }
    }
}
