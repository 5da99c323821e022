/*
 * Binds the event publishing interfaces to their concrete EventStore and EventInvoker types in the
 * module's Ioc container.
 */
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using Meldevia365.BLL.Configuration;
using Meldevia365.BLL.IoC;

namespace GovernMetadata.BLL.Module_Start
{
    public static class IocConfig
    {
        public static void Register()
        {
            Ioc.RegisterType<IEventStore, EventStore>();
            Ioc.RegisterType<IEventInvoker, EventInvoker>();
        }
    }
}
