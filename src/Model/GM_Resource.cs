/*
 * A named resource belonging to one item. The container makes ItemId required.
 */
namespace GovernMetadata.Model
{
    public class GM_Resource
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>The resource's JSON text.</summary>
        public string Data { get; set; }
    }
}
