/*
 * Entity for one history entry of an item: a comment, its creation time and creator. The container
 * requires a parent item.
 */
using System;

namespace GovernMetadata.Model
{
    public class GM_ItemHistory
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string Comment { get; set; }
        public DateTimeOffset Created { get; set; }
        public int CreatedBy { get; set; }
    }
}
