/*
 * Signals a missing metadata value by id; the class has no access modifier, so it is internal to
 * its assembly.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    class MetadataNotFoundException : Exception
    {
        public MetadataNotFoundException(int metadataId) : base($"Metadata not found with id {metadataId}")
        {
            Data.Add("MetadataId", metadataId);
        }
    }
}
