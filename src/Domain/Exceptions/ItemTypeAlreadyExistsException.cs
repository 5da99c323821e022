/*
 * Signals a duplicate item type name; only the message carries the name, and Data stays empty.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class ItemTypeAlreadyExistsException : Exception
    {
        public ItemTypeAlreadyExistsException(string itemTypeName) : base($"Item type with name '{itemTypeName}' already exists")
        {
        }
    }
}
