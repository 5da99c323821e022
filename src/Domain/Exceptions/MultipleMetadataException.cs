/*
 * Signals a metadata name set more than once; the name goes into the message and under
 * "MetadataName".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class MultipleMetadataException : Exception
    {
        public MultipleMetadataException(string metadataName) : base($"Metadata {metadataName} cannot be set multiple times")
        {
            Data.Add("MetadataName", metadataName);
        }
    }
}
