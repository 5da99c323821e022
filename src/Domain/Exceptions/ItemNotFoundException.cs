/*
 * Signals a missing item; the message is fixed and the id is kept under "ItemId".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class ItemNotFoundException : Exception
    {
        public ItemNotFoundException(int itemId) : base("Item not found")
        {
            Data.Add("ItemId", itemId);
        }
    }
}
