/*
 * Holds the shared DTO returned by GetAllMetadataDefinition and GetSingleMetadataDefinition, with
 * id, internal name and parsed schema, plus an internal SchemaDto that keeps schema attributes as
 * plain strings.
 */
using GovernMetadata.Model.Definitions;
using Newtonsoft.Json;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata.Dto
{
    public class MetadataDefinitionDto
    {
        public int Id { get; set; }
        public string InternalName { get; set; }
        public ISchema Schema { get; set; }
    }
    
    class SchemaDto
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Required { get; set; }
        public string Defaultvalue { get; set; }
        public string HelpText { get; set; }
        public string Placeholder { get; set; }
        public string Regex { get; set; }
        public string RegexErrorMessage { get; set; }
        /// <summary>
        /// JsonIgnore makes Json.NET skip this property on both serialization and deserialization.
        /// </summary>
        [JsonIgnore]
        public string DatabaseColumnName { get; set; }
    }
}
