/*
 * Signals an item type still in use: name "Doc" with 3 gives "...is in use by 3 items", and both
 * values also go into Data.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class ItemTypeInUseException : Exception
    {
        public ItemTypeInUseException(string itemTypeName, int itemsCount) : base($"Item type with name '{itemTypeName}' is in use by {itemsCount} items")
        {
            Data.Add("ItemTypeName", itemTypeName);
            Data.Add("ItemsCount", itemsCount);
        }
    }
}
