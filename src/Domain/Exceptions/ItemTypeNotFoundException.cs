/*
 * Signals a missing item type; its id appears in the message and under "ItemTypeId".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class ItemTypeNotFoundException : Exception
    {
        public ItemTypeNotFoundException(int itemTypeId) : base($"Itemtype not found with id {itemTypeId}")
        {
            Data.Add("ItemTypeId", itemTypeId);
        }
    }
}
