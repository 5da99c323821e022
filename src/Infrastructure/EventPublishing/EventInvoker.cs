/*
 * Sends an event to each handler registered for it in the event store, one after another. Each
 * handler is resolved from the IoC container and its HandleAsync is called by reflection, with
 * Invoke blocking until it finishes.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Meldevia365.BLL.Context;
using Meldevia365.BLL.IoC;

namespace GovernMetadata.BLL.V1.Infrastructure.EventPublishing
{
    public class EventInvoker : IEventInvoker
    {
        private IEventStore _eventStore;
        
        public EventInvoker(IEventStore eventStore)
        {
            _eventStore = eventStore;
        }

        public void Invoke(IEvent e)
        {
            var registrations = _eventStore.GetRegistrationsForEvent(e);
            foreach (var registration in registrations)
            {
                var handler = Ioc.Resolve(registration.EventHandlerType);
                if (handler == null)
                {
                    throw new Exception($"Error instantiating eventhandler '{registration.EventHandlerType}' found for event '{e.GetType().Name}'");
                }
                
                var contextData = Ioc.Resolve<IContextData>();

                // HttpContext.Current is bound to the request thread, so it is handed to the
                // context data before the handler runs on a pool thread, and it is cleared
                // afterwards.
                if (HttpContext.Current != null)
                {
                    contextData.SetHttpContext(HttpContext.Current);
                }

                // Task.Run followed by Wait blocks until the handler's task has finished, so
                // Invoke returns only after every handler is done.
                Task.Run(() => (Task)registration.EventHandlerType.GetMethod("HandleAsync", new Type[] { e.GetType() }).Invoke(handler, new object[] { e })).Wait();

                contextData.SetHttpContext(null);
            }
        }
    }
}
