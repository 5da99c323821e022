/*
 * Tests the schema model directly, without HTTP calls. It covers parsing and validating schema
 * JSON, writing a schema back out, splitting an item's values into stored rows, and turning stored
 * or filter values into the type each schema uses. Parsed schemas are chosen by their type field,
 * so the casts to TextSchema and TaxonomySchema depend on the JSON given. The last test checks
 * resource data built from a JSON string or a JSON object.
 */
using System;
using System.Linq;
using GovernMetadata.Model;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GovernMetadata.Tests
{
    public class SchemaTests
    {
        /// <summary>
        /// The rejected cases, in order, are: an unknown type, no type, the type in the wrong case,
        /// a blank label, a regex that does not compile, a list default for text, a non-boolean
        /// checkbox default, a term whose id is not a GUID and that has no label, and a principal
        /// given as text.
        /// </summary>
        [Theory]
        [InlineData("{\"type\":\"text\",\"label\":\"Code\",\"regex\":\"^P-\\\\d+$\",\"defaultvalue\":\"P-1\"}", true)]
        [InlineData("{\"type\":\"taxonomy\",\"label\":\"Topic\",\"defaultvalue\":[{\"id\":\"6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11\",\"label\":\"Finance\"}]}", true)]
        [InlineData("{\"type\":\"date\",\"label\":\"Due\"}", false)]
        [InlineData("{\"label\":\"Due\"}", false)]
        [InlineData("{\"type\":\"Checkbox\",\"label\":\"Approved\"}", false)]
        [InlineData("{\"type\":\"text\",\"label\":\" \"}", false)]
        [InlineData("{\"type\":\"text\",\"label\":\"Code\",\"regex\":\"([a-z\"}", false)]
        [InlineData("{\"type\":\"text\",\"label\":\"Code\",\"defaultvalue\":[\"a\"]}", false)]
        [InlineData("{\"type\":\"checkbox\",\"label\":\"Approved\",\"defaultvalue\":\"maybe\"}", false)]
        [InlineData("{\"type\":\"taxonomy\",\"label\":\"Topic\",\"defaultvalue\":[{\"id\":\"finance\"}]}", false)]
        [InlineData("{\"type\":\"principal\",\"label\":\"Owner\",\"defaultvalue\":[\"admin\"]}", false)]
        public void A_schema_is_valid_with_a_known_type_a_label_a_regex_that_compiles_and_a_fitting_default(string json, bool valid)
        {
            Assert.Equal(valid, SchemaParser.Parse(json).IsValidSchema());
        }

        [Fact]
        public void A_schema_is_stored_and_read_back_whatever_the_casing()
        {
            // Keys with an upper first letter are accepted on parse.
            var schema = SchemaParser.Parse("{\"Type\":\"text\",\"Label\":\"Code\",\"Required\":true,\"Defaultvalue\":\"P-1\"}");
            // Writing the schema out in camel case and parsing it again checks the round trip
            // across casings.
            var camelCased = JsonConvert.SerializeObject(schema, new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });

            var read = (TextSchema)SchemaParser.Parse(camelCased);

            Assert.Equal(new object[] { "text", "Code", true, "P-1" }, new object[] { read.Type, read.Label, read.Required, (string)read.Defaultvalue });
            // DatabaseColumnName is not written out at all.
            Assert.DoesNotContain("DatabaseColumnName", camelCased, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void Lists_are_stored_one_row_per_term_or_principal_and_single_values_in_one_row()
        {
            // Builds a definition of the given type with a minimal schema that carries only a type
            // and a label.
            GM_MetadataDefinition Definition(string type) => GM_MetadataDefinition.Create(type, SchemaParser.Parse($"{{\"type\":\"{type}\",\"label\":\"x\"}}"));
            var item = new GM_Item();

            // The two terms give two rows, one per term, each keeping its label in ValueText.
            item.AddMetadata(Definition("taxonomy"), JToken.Parse("[{\"id\":\"6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11\",\"label\":\"Finance\"},{\"label\":\"Legal\"}]"));
            // A principal list can mix a bare number and an object with principalID, and both
            // become ValuePrincipalId, here 3 and 4.
            item.AddMetadata(Definition("principal"), JToken.Parse("[3,{\"principalID\":4}]"));
            // Null for a list type adds no row, while null for text adds one row whose ValueText
            // is null; that is why five calls give six rows (2 + 2 + 0 + 1 + 1).
            item.AddMetadata(Definition("principal"), null);
            item.AddMetadata(Definition("text"), null);
            // The string true is stored as ValueBool true.
            item.AddMetadata(Definition("checkbox"), "true");

            Assert.Equal(new[] { "taxonomy", "taxonomy", "principal", "principal", "text", "checkbox" }, item.Metadata.Select(x => x.MetadataName));
            Assert.Equal(new Guid("6f1c2b52-7d1e-4b8e-9a51-0d3c4a2f9e11"), item.Metadata.First().ValueTermId);
            Assert.Equal(new[] { "Finance", "Legal" }, item.Metadata.Take(2).Select(x => x.ValueText));
            Assert.Equal(new int?[] { 3, 4 }, item.Metadata.Skip(2).Take(2).Select(x => x.ValuePrincipalId));
            Assert.Null(item.Metadata.ElementAt(4).ValueText);
            Assert.True(item.Metadata.Last().ValueBool);
        }

        [Fact]
        public void Each_type_shows_its_stored_value_and_reads_filter_text_as_its_columns_type()
        {
            // One stored row with every column filled lets each schema show which column it reads.
            var stored = new MetadataValue { ValueText = "Finance", ValueBool = true, ValueTermId = Guid.Empty, ValuePrincipalId = 7 };
            var taxonomy = (TaxonomySchema)SchemaParser.Parse("{\"type\":\"taxonomy\"}");
            var principal = SchemaParser.Parse("{\"type\":\"principal\"}");
            var checkbox = SchemaParser.Parse("{\"type\":\"checkbox\"}");

            // Taxonomy gives a Term built from ValueText, principal gives the id 7, and checkbox
            // gives the bool.
            Assert.Equal("Finance", ((TaxonomySchema.Term)taxonomy.GetValueObject(stored)).Label);
            Assert.Equal(7, principal.GetValueObject(stored));
            Assert.Equal(true, checkbox.GetValueObject(stored));
            // With no default set, a checkbox defaults to false.
            Assert.Equal(false, checkbox.GetDefaultValue());

            // Before ModifyFilterName the taxonomy filter works by label, so the text passes
            // through unchanged; once the filter is named id, the column is ValueTermId and the
            // text is read as a Guid.
            Assert.Equal("Finance", taxonomy.GetValueObject("Finance"));
            taxonomy.ModifyFilterName("id");
            Assert.Equal("ValueTermId", taxonomy.DatabaseColumnName);
            Assert.Equal(Guid.Empty, taxonomy.GetValueObject(Guid.Empty.ToString()));
            Assert.Equal(7, principal.GetValueObject("7"));
            // For principals, filter text that is not a number comes back as the same string,
            // while "7" becomes the int 7.
            Assert.Equal("admin@example.test", principal.GetValueObject("admin@example.test"));
            // The text False becomes the bool false.
            Assert.Equal(false, checkbox.GetValueObject("False"));
        }

        [Fact]
        public void Resource_data_is_a_json_object_and_serializes_back_to_the_same_json()
        {
            // The serialized text must equal the input exactly, so both the property order and the
            // array survive.
            const string json = "{\"url\":\"https://example.test/a\",\"pages\":[1,2]}";

            Assert.Equal(json, JsonConvert.SerializeObject(ResourceData.GetResourceData("document", json)));
            Assert.Equal(json, JsonConvert.SerializeObject(ResourceData.GetResourceData("document", JObject.Parse(json))));
            // IResourceData can be deserialized straight from JSON, and a JSON object passes
            // IsValid.
            Assert.True(JsonConvert.DeserializeObject<IResourceData>(json).IsValid());
            Assert.False(ResourceData.GetResourceData("document", "no json").IsValid());
            // A JSON array, plain text and null all fail IsValid; of the inputs tried here, only
            // an object passes.
            Assert.False(ResourceData.GetResourceData("document", "[1]").IsValid());
            Assert.False(ResourceData.GetResourceData("document", null).IsValid());
        }
    }
}
