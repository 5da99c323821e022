/*
 * Signals a duplicate metadata definition name, which appears only in the message.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class MetadataDefinitionAlreadyExistsException : Exception
    {
        public MetadataDefinitionAlreadyExistsException(string metadataName) : base($"Metadata with name '{metadataName}' already exists")
        {
        }
    }
}
