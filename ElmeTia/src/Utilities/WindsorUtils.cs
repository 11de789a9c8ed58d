using System.Linq;
using System.Reflection;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.ModelBuilder.Inspectors;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.SFTP;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// A static class to provide implementations of many of the required dependency injection functions
    /// </summary>
    public static class WindsorUtils
    {
        /// <summary>
        /// get the test HQ assembly name
        /// </summary>
        public static string TestHQAssembly => "EmbroideryConnectTestHQ";
        /// <summary>
        /// get the test ElmeTia assembly name
        /// </summary>
        public static string ElmeTiaAssembly => "ElmeTia";

        /// <summary>
        /// get the test ProgrammingLib assembly name
        /// </summary>
        public static string ECProgrammingLibAssembly => "EmbroideryConnectProgrammingLib";

        /// <summary>
        /// Registers all of a type from the specified interface.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public static BasedOnDescriptor RegisterAllOfTypeFromInterface<T>(string assemblyName = null)
        {
            // Registers each matching class under the interface T, so callers resolve T rather
            // than the concrete type.
            return GetTypesFromAssembly<T>(assemblyName).WithService.FromInterface(typeof(T));
        }

        /// <summary>
        /// Registers all of a type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public static BasedOnDescriptor RegisterAllOfType<T>(string assemblyName = null)
        {
            // Registers each matching class under its own concrete type only.
            return GetTypesFromAssembly<T>(assemblyName).WithService.Self();
        }

        /// <summary>
        /// Gets all types of type <typeparamref name="T"/> from an assembly 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        private static BasedOnDescriptor GetTypesFromAssembly<T>(string assemblyName)
        {
            FromDescriptor fromDescriptor;
            // Without a name the entry assembly is scanned, including internal types; a named
            // assembly contributes only its public types.
            if (string.IsNullOrEmpty(assemblyName))
            {
                fromDescriptor = Classes.FromAssemblyNamed(GetEntryAssemblyName())
                    .IncludeNonPublicTypes();
            }
            else
            {
                fromDescriptor = Classes.FromAssemblyNamed(assemblyName);
            }

            // Every registration is transient, so each resolve gives a new instance.
            return fromDescriptor.BasedOn<T>().LifestyleTransient();
        }

        /// <summary>
        /// Registers the typed factories.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void RegisterTypedFactories(this IWindsorContainer container)
        {
            // The facility must be added before the AsFactory registrations below, which depend on
            // it.
            container.AddFacility<TypedFactoryFacility>();
            // These interfaces get no hand-written implementation; Windsor generates one that
            // resolves components from the container.
            container.Register(
                // Programming Lib
                Component.For<ISFTPManagerFactory>().AsFactory(),
                // ElmeTia
                Component.For<IRelayCommandFactory>().AsFactory(),
                Component.For<IDeviceHttpClientFactory>().AsFactory(),
                Component.For<IBrotherHttpsClientFactory>().AsFactory(),
                Component.For<IDeviceUnmountTransactionFactory>().AsFactory(),
                Component.For<IDeviceCacheTimerFactory>().AsFactory(),
                Component.For<IDeviceCommandTypedFactory>().AsFactory()
            );
        }

        /// <summary>
        /// Disables the property injection, use the method when need to set up a ViewModel manually among test code.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void DisablePropertyInjection(IWindsorContainer container)
        {
            // Single throws if the inspector is absent, so calling this twice on one container
            // fails.
            var component = container.Kernel.ComponentModelBuilder.Contributors.OfType<PropertiesDependenciesModelInspector>().Single();
            // Call this before registering the components concerned; models already built keep
            // their property dependencies.
            container.Kernel.ComponentModelBuilder.RemoveContributor(component);
        }
        
        /// <summary>
        /// Gets the name of the entry assembly
        /// </summary>
        /// <returns></returns>
        private static string GetEntryAssemblyName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }
    }
}
