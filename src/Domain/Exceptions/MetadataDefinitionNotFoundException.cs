/*
 * Signals a missing metadata definition, with constructors for lookup by name, by id, or both.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class MetadataDefinitionNotFoundException : Exception
    {
        /// <summary>
        /// The message shows only the name; the id is reachable through Data.
        /// </summary>
        public MetadataDefinitionNotFoundException(string metadataDefinitionName, int metadataDefinitionId) : base($"MetadataDefinition not found {metadataDefinitionName}")
        {
            Data.Add("MetadataDefinitionId", metadataDefinitionId);
            Data.Add("MetadataDefinitionName", metadataDefinitionName);
        }

        public MetadataDefinitionNotFoundException(string metadataDefinitionName) : base($"MetadataDefinition not found {metadataDefinitionName}")
        {
            // The key here is spelled "MetadatadefinitionName", which differs from the
            // two-argument constructor's key, so lookups must use this exact string.
            Data.Add("MetadatadefinitionName", metadataDefinitionName);
        }

        public MetadataDefinitionNotFoundException(int metadataDefinitionId) : base($"MetadataDefinition not found with id: {metadataDefinitionId}")
        {
            Data.Add("MetadataDefinitionId", metadataDefinitionId);
        }
    }
}
