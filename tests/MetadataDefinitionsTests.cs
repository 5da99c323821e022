/*
 * Exercises the metadata definition endpoints through the Api helper. Each test creates its own
 * definitions and item types, acts on them, and checks both the JSON that comes back and the text
 * of refused calls, whose leading exception name is compared. In these expectations deleting is
 * soft: a deleted definition drops out of the list but can still be read by id and undeleted,
 * while its item type bindings stay gone. Id 999999 serves as an id expected not to exist.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace GovernMetadata.Tests
{
    public class MetadataDefinitionsTests
    {
        [Fact]
        public void List_gives_the_live_definitions()
        {
            var live = Api.CreateDefinition(new { type = "text", label = "Text" });
            var deleted = Api.CreateDefinition(new { type = "checkbox", label = "Box" });
            // Deleting before listing lets one list call show both sides: the live id must be
            // present and the deleted one absent.
            Api.Delete($"metadatadefinitions/{deleted.Id}");

            var ids = Api.Get("metadatadefinitions").Select(x => (int)x["Id"]).ToList();

            Assert.Contains(live.Id, ids);
            Assert.DoesNotContain(deleted.Id, ids);
        }

        [Fact]
        public void One_definition_is_read_deleted_or_not()
        {
            var definition = Api.CreateDefinition(new { type = "checkbox", label = "Box", helpText = "Tick it" });
            Api.Delete($"metadatadefinitions/{definition.Id}");

            // Reading by id still succeeds after the delete, so the single read is expected to
            // ignore the deleted state that the list filters on.
            var read = Api.Get($"metadatadefinitions/{definition.Id}");

            Assert.Equal(definition.Name, (string)read["InternalName"]);
            Assert.Equal("Tick it", (string)read["Schema"]["HelpText"]);
            // The returned schema is expected to leave DatabaseColumnName empty.
            Assert.Null(read["Schema"]["DatabaseColumnName"]);
            // An unknown id fails here with MetadataNotFoundException, a different name from the
            // MetadataDefinitionNotFoundException that update and delete give.
            Assert.StartsWith("MetadataNotFoundException:", Api.Refused(HttpMethod.Get, "metadatadefinitions/999999"));
        }

        [Fact]
        public void Create_names_the_definition_from_its_label_and_refuses_an_invalid_schema_or_a_name_in_use()
        {
            var label = Api.Unique("CostCentre");
            var schema = new { type = "text", label = "Cost centre" };

            // The posted label becomes the InternalName unchanged, while the schema keeps its own
            // display label.
            var created = Api.Post("metadatadefinitions", new { label, schema });

            Assert.Equal(label, (string)created["InternalName"]);
            Assert.Equal("Cost centre", (string)Api.Get($"metadatadefinitions/{created["Id"]}")["Schema"]["Label"]);
            // The same label in upper case is still refused as existing, so name clashes are
            // expected to be found regardless of case.
            Assert.StartsWith("MetadataDefinitionAlreadyExistsException:", Api.Refused(HttpMethod.Post, "metadatadefinitions", new { label = label.ToUpper(), schema }));
            // date is not among the types that metadatadefinitions/types lists, so this schema is
            // refused even with a fresh label.
            Assert.StartsWith("InvalidMetadataSchemaException:", Api.Refused(HttpMethod.Post, "metadatadefinitions", new { label = Api.Unique("Date"), schema = new { type = "date", label = "Date" } }));
        }

        [Fact]
        public void Update_replaces_the_schema_but_keeps_its_type()
        {
            var definition = Api.CreateDefinition(new { type = "text", label = "Text" });

            // Put sends a whole schema, and its keys come back with an upper first letter (Label,
            // Defaultvalue) when read.
            Api.Put($"metadatadefinitions/{definition.Id}", new { schema = new { type = "text", label = "Renamed", defaultvalue = "n/a" } });

            var schema = Api.Get($"metadatadefinitions/{definition.Id}")["Schema"];
            Assert.Equal("Renamed", (string)schema["Label"]);
            Assert.Equal("n/a", (string)schema["Defaultvalue"]);
            // Three refusals follow: changing text to checkbox, a schema with no label, and an
            // unknown id; the first two share the exception name and differ only in the message
            // after it.
            Assert.StartsWith("InvalidMetadataSchemaException: Schema type cannot be changed", Api.Refused(HttpMethod.Put, $"metadatadefinitions/{definition.Id}", new { schema = new { type = "checkbox", label = "Box" } }));
            Assert.StartsWith("InvalidMetadataSchemaException: Schema validation", Api.Refused(HttpMethod.Put, $"metadatadefinitions/{definition.Id}", new { schema = new { type = "text" } }));
            Assert.StartsWith("MetadataDefinitionNotFoundException:", Api.Refused(HttpMethod.Put, "metadatadefinitions/999999", new { schema = new { type = "text", label = "Text" } }));
        }

        [Fact]
        public void Delete_hides_the_definition_and_drops_its_bindings()
        {
            var itemTypeId = Api.CreateItemType();
            var definition = Api.CreateDefinition(new { type = "text", label = "Text" });
            // Binding the definition to a new item type gives the delete a binding to drop.
            Api.Post($"itemtypes/{itemTypeId}/metadatadefinitions", new { metadataId = definition.Id });

            Api.Delete($"metadatadefinitions/{definition.Id}");

            Assert.Empty(Api.Get($"itemtypes/{itemTypeId}/metadatadefinitions"));
            Assert.DoesNotContain(definition.Id, Api.Get("metadatadefinitions").Select(x => (int)x["Id"]));
            Assert.StartsWith("MetadataDefinitionNotFoundException:", Api.Refused(HttpMethod.Delete, "metadatadefinitions/999999"));
        }

        [Fact]
        public void Undelete_brings_the_definition_back_without_its_bindings()
        {
            var itemTypeId = Api.CreateItemType();
            var definition = Api.CreateDefinition(new { type = "text", label = "Text" });
            Api.Post($"itemtypes/{itemTypeId}/metadatadefinitions", new { metadataId = definition.Id });
            Api.Delete($"metadatadefinitions/{definition.Id}");

            // Undelete is an action under the definition's path, sent as a Put with an empty body.
            Api.Put($"metadatadefinitions/{definition.Id}/actions/undelete", new { });

            Assert.Contains(definition.Id, Api.Get("metadatadefinitions").Select(x => (int)x["Id"]));
            // The binding made before the delete is still gone, so undelete restores only the
            // definition itself.
            Assert.Empty(Api.Get($"itemtypes/{itemTypeId}/metadatadefinitions"));
        }

        [Fact]
        public void Types_lists_the_schema_types()
        {
            // Assert.Equal compares element by element, so the order of the listed types is part
            // of the check.
            Assert.Equal(new[] { "text", "checkbox", "taxonomy", "principal" }, Api.Get("metadatadefinitions/types").Select(x => (string)x));
        }
    }
}
