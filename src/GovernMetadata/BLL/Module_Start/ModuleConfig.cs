/*
 * At start, registers the Ioc bindings, then passes this module's type to
 * EventStore.RegisterAllInAssembly; ApplicationReady does nothing.
 */
using Meldevia365.BLL.Managers;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using Meldevia365.BLL.Configuration;

namespace GovernMetadata.BLL.Module_Start
{
	public class ModuleConfig : IMeldeviaModule
	{
		public void ApplicationReady()
        {
        }
		public void ApplicationStart()
        {
			IocConfig.Register();
			EventStore.RegisterAllInAssembly(GetType());
        }
	}
}
