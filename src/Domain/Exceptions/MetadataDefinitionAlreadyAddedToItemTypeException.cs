/*
 * Signals that a metadata definition id is already on an item type; no Data entries are added.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class MetadataDefinitionAlreadyAddedToItemTypeException : Exception
    {
        public MetadataDefinitionAlreadyAddedToItemTypeException(int id) : base($"Metadata with id '{id}' already added")
        {
        }
    }
}
