/*
 * Async event handler; contravariant T lets base-event handlers take derived events.
 */
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public interface IEventHandler<in T> where T : IEvent
    {
        Task HandleAsync(T eventArgument);
    }
}
