/*
 * Summary of an item type with its item count, plus a projection for building it from GM_ItemType.
 */
using System;
using GovernMetadata.Model;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Get.Dto
{
    public class ItemTypeDto
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int ItemCount { get; set; }

        /// <summary>
        /// An Expression rather than a compiled delegate lets LINQ to Entities translate the
        /// projection, so ItemCount is counted in the database without loading the items.
        /// </summary>
        internal static System.Linq.Expressions.Expression<Func<GM_ItemType, ItemTypeDto>> ProjectTo()
        {
            return x => new ItemTypeDto
            {
                Id = x.Id,
                Name = x.Name,
                ItemCount = x.Items.Count
            };
        }
    }
}
