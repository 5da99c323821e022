/*
 * Invoke takes any IEvent and returns void, so callers cannot await it.
 */
namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public interface IEventInvoker
    {
        void Invoke(IEvent e);
    }
}
