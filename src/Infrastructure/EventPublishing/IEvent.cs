/*
 * Event contract: an item ID plus a schema example string.
 */
namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public interface IEvent
    {
        int ItemId { get; }
        string SchemaExample { get; }
    }
}
