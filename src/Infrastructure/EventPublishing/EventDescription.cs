/*
 * Pairs an event's name with its example schema text so events can be listed.
 */
namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public class EventDescription
    {
        public string EventName { get; set; }
        public string SchemaExample { get; set; }
    }
}
