/*
 * Entity for a named event registration on an item type. The container requires each one to belong
 * to a GM_ItemType through ItemTypeId.
 */
namespace GovernMetadata.Model
{
    public class GM_EventRegistration
    {
        public int Id { get; set; }
        public int ItemTypeId { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string EventName { get; set; }
        public string Configuration { get; set; }
    }
}
