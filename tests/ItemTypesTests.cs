/*
 * Tests the item-type endpoints: item counts, not-found answers, case-insensitive name uniqueness,
 * deletion with its cascade and its refusal, and binding metadata definitions to a type in a sort
 * order. Names come from Api.Unique, and lookups filter by id, so types left over from other tests
 * do not disturb the checks.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace GovernMetadata.Tests
{
    public class ItemTypesTests
    {
        [Fact]
        public void Item_types_are_listed_and_read_with_their_item_counts()
        {
            var used = Api.CreateItemType();
            var unused = Api.CreateItemType();
            Api.Post("items", new { itemTypeId = used });
            Api.Post("items", new { itemTypeId = used });

            var all = Api.Get("itemtypes");

            // Single on the id, because the list also holds every type the other tests made.
            Assert.Equal(2, (int)all.Single(x => (int)x["Id"] == used)["ItemCount"]);
            Assert.Equal(0, (int)all.Single(x => (int)x["Id"] == unused)["ItemCount"]);
            // Reading a single type gives the same count as the list.
            Assert.Equal(2, (int)Api.Get($"itemtypes/{used}")["ItemCount"]);
        }

        [Fact]
        public void An_unknown_item_type_is_not_found()
        {
            // Id 999999 is taken to be absent from the store.
            Assert.StartsWith("ItemTypeNotFoundException:", Api.Refused(HttpMethod.Get, "itemtypes/999999"));
        }

        [Fact]
        public void Create_refuses_a_name_in_use_whatever_its_case()
        {
            var name = Api.Unique("Type");
            var id = (int)Api.Post("itemtypes", new { name })["Id"];

            Assert.Equal(name, (string)Api.Get($"itemtypes/{id}")["Name"]);
            // An upper-case copy of a used name counts as taken.
            Assert.StartsWith("ItemTypeAlreadyExistsException:", Api.Refused(HttpMethod.Post, "itemtypes", new { name = name.ToUpper() }));
        }

        [Fact]
        public void Rename_refuses_another_types_name_but_not_the_types_own()
        {
            var id = Api.CreateItemType();
            var taken = (string)Api.Get($"itemtypes/{Api.CreateItemType()}")["Name"];
            var name = Api.Unique("Renamed");

            Api.Put($"itemtypes/{id}", new { name });
            // Renaming a type to its own name in another case is allowed, and the stored name
            // takes the new case.
            Api.Put($"itemtypes/{id}", new { name = name.ToUpper() });

            Assert.Equal(name.ToUpper(), (string)Api.Get($"itemtypes/{id}")["Name"]);
            // A name held by another type is refused on rename as it is on create.
            Assert.StartsWith("ItemTypeAlreadyExistsException:", Api.Refused(HttpMethod.Put, $"itemtypes/{id}", new { name = taken }));
        }

        [Fact]
        public void Delete_removes_the_type_with_its_bindings_and_registrations()
        {
            var id = Api.CreateItemType();
            // The binding body refers to the definition by metadataId.
            Api.Post($"itemtypes/{id}/metadatadefinitions", new { metadataId = Api.CreateDefinition(new { type = "text", label = "Text" }).Id });
            Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });

            Api.Delete($"itemtypes/{id}");

            Assert.StartsWith("ItemTypeNotFoundException:", Api.Refused(HttpMethod.Get, $"itemtypes/{id}"));
            // Listings under a deleted type's id answer with empty lists, not with not-found.
            Assert.Empty(Api.Get($"itemtypes/{id}/metadatadefinitions"));
            Assert.Empty(Api.Get($"itemtypes/{id}/eventregistrations"));
        }

        [Fact]
        public void Delete_is_refused_while_items_use_the_type_even_deleted_ones()
        {
            var id = Api.CreateItemType();
            var itemId = (int)Api.Post("items", new { itemTypeId = id })["Id"];
            // Item deletion only marks the item deleted, so the type still counts it below.
            Api.Delete($"items/{itemId}");

            // The message ends with the item count, here 1, which includes the deleted item.
            Assert.EndsWith("is in use by 1 items", Api.Refused(HttpMethod.Delete, $"itemtypes/{id}"));
            Assert.StartsWith("ItemTypeNotFoundException:", Api.Refused(HttpMethod.Delete, "itemtypes/999999"));
        }

        [Fact]
        public void A_definition_is_bound_once()
        {
            var id = Api.CreateItemType();
            var definition = Api.CreateDefinition(new { type = "text", label = "Text" });

            Api.Post($"itemtypes/{id}/metadatadefinitions", new { metadataId = definition.Id });

            // The binding list exposes the definition's InternalName.
            Assert.Equal(definition.Name, (string)Api.Get($"itemtypes/{id}/metadatadefinitions").Single()["InternalName"]);
            Assert.StartsWith("MetadataDefinitionAlreadyAddedToItemTypeException:", Api.Refused(HttpMethod.Post, $"itemtypes/{id}/metadatadefinitions", new { metadataId = definition.Id }));
            // A definition id that does not exist is refused with its own exception.
            Assert.StartsWith("MetadataDefinitionNotFoundException:", Api.Refused(HttpMethod.Post, $"itemtypes/{id}/metadatadefinitions", new { metadataId = 999999 }));
        }

        [Fact]
        public void Bindings_are_listed_in_sort_order_and_moved_both_ways()
        {
            var id = Api.CreateItemType();
            var ids = Enumerable.Range(0, 3).Select(_ => Api.CreateDefinition(new { type = "text", label = "Text" }).Id).ToArray();
            foreach (var definitionId in ids)
                Api.Post($"itemtypes/{id}/metadatadefinitions", new { metadataId = definitionId });

            // The Id of each listed binding is the definition's id, which is why it is compared
            // with ids.
            int[] Order() => Api.Get($"itemtypes/{id}/metadatadefinitions").Select(x => (int)x["Id"]).ToArray();

            Assert.Equal(ids, Order());
            // The binding is addressed by definition id; moving the last one to 0 turns [0,1,2]
            // into [2,0,1].
            Api.Put($"itemtypes/{id}/metadatadefinitions/{ids[2]}", new { sortOrder = 0 });
            Assert.Equal(new[] { ids[2], ids[0], ids[1] }, Order());
            // Positions are renumbered 0, 1, 2 after the move, with no gaps or duplicates.
            Assert.Equal(new[] { 0, 1, 2 }, Api.Get($"itemtypes/{id}/metadatadefinitions").Select(x => (int)x["SortOrder"]));
            // ids[0] sits at position 1 and moves to 2, so ids[1] shifts up and the order becomes
            // [2,1,0].
            Api.Put($"itemtypes/{id}/metadatadefinitions/{ids[0]}", new { sortOrder = 2 });
            Assert.Equal(new[] { ids[2], ids[1], ids[0] }, Order());
        }

        [Fact]
        public void Unbind_removes_the_binding_only()
        {
            var id = Api.CreateItemType();
            var definition = Api.CreateDefinition(new { type = "text", label = "Text" });
            Api.Post($"itemtypes/{id}/metadatadefinitions", new { metadataId = definition.Id });

            Api.Delete($"itemtypes/{id}/metadatadefinitions/{definition.Id}");

            Assert.Empty(Api.Get($"itemtypes/{id}/metadatadefinitions"));
            // The definition itself is still readable after the unbind.
            Assert.Equal(definition.Name, (string)Api.Get($"metadatadefinitions/{definition.Id}")["InternalName"]);
            // Unbinding again gives the same exception as an unknown definition.
            Assert.StartsWith("MetadataDefinitionNotFoundException:", Api.Refused(HttpMethod.Delete, $"itemtypes/{id}/metadatadefinitions/{definition.Id}"));
        }
    }
}
