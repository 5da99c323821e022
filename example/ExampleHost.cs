/*
 * Registers the host services in Ioc and starts the module. It then builds a Web API configuration
 * with attribute routes and a resolver that asks Ioc for every service, including controllers.
 * Once that configuration is initialized, it tells the module it is ready and returns the
 * configuration. The registrations come first so that they exist by the time ApplicationStart
 * runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using GovernMetadata.BLL.Module_Start;
using Meldevia365.BLL.Context;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.ExampleHost
{
    /// <summary>
    /// Does the host platform's part: registers its services, starts the module and builds the
    /// Web API configuration whose controllers come from Ioc.
    /// </summary>
    public static class ExampleHost
    {
        public static HttpConfiguration Configure()
        {
            // RegisterType rebinds, so a later registration of the same interface replaces an
            // earlier one rather than adding a second.
            Ioc.RegisterType<ILogger, ConsoleLogger>();
            Ioc.RegisterType<IAppSettingsManager, ConfigAppSettingsManager>();
            Ioc.RegisterType<IPrincipalManager, SettingsPrincipalManager>();
            Ioc.RegisterType<IRightsManager, SettingsRightsManager>();
            Ioc.RegisterType<IContextData, ContextData>();

            var module = new ModuleConfig();
            module.ApplicationStart();

            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            config.DependencyResolver = new IocDependencyResolver();
            // Responses carry full exception details for every client, not only local ones.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // Routes and services are finalized here, before ApplicationReady, so the module is
            // told it is ready only once the configuration is complete.
            config.EnsureInitialized();

            module.ApplicationReady();
            return config;
        }

        private class IocDependencyResolver : IDependencyResolver
        {
            public object GetService(System.Type serviceType)
            {
                // Ioc.Resolve gives null for a type it cannot build, and Web API then falls back
                // to its own default for that service.
                return Ioc.Resolve(serviceType);
            }

            public IEnumerable<object> GetServices(System.Type serviceType)
            {
                // No extra instances are supplied, so Web API uses only its built-in services
                // where it asks for several.
                return Enumerable.Empty<object>();
            }

            public IDependencyScope BeginScope()
            {
                // Every request shares this one resolver, so there is no per-request scope, and
                // Dispose does nothing.
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}
