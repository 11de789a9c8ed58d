/*
 * Builds a Windsor container around the caller's settings and native interop objects. It names a
 * concrete implementation for each service that the hub's HTTP servers, device commands and SFTP
 * managers resolve. Components given no lifestyle get Windsor's default singleton and are shared
 * for the container's life. Commands, modules, transactions, timers, HTTPS clients and the
 * persistent SFTP managers are transient and built anew on each resolve. The container is returned
 * unresolved, and the caller adds the remaining components before resolving anything that depends
 * on them.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.HTTPSServer.Modules;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// A container with CommonComponentInstaller's registrations for the hub's servers, device
    /// commands (the unmount and remount calls made around SFTP work) and SFTP managers. The
    /// installer's assembly scans fail here, so the scanned types are listed. Tests register the
    /// rest (request handler, device manager, design queue) themselves.
    /// </summary>
    public static class HubContainer
    {
        /// <summary>
        /// Settings and native are registered as instances, so every component that depends on them
        /// receives exactly these objects instead of ones the container creates.
        /// </summary>
        public static WindsorContainer Create(IApplicationSettingsProvider settings, INativeInteropInterface native)
        {
            var container = new WindsorContainer();
            // The typed factory facility has to be added before registering, because the AsFactory
            // registration for IHttpModuleFactory below relies on it.
            container.RegisterTypedFactories();
            // Three authenticators share one service. A dependency that names no component
            // receives the first one registered, the VER_04 basic authenticator. HTTPSServer is
            // tied to the basic and legacy basic ones by their default component names, and
            // HTTPServer to the null one. Classes.From lists exact types, so DeviceHTTPSPutCommand
            // is the only command registered, and it is wrapped by
            // AutoReleaseDeviceCommandInterceptor. The three versioned connections modules are
            // registered only as themselves. The fallback LegacyConnectionsModule is therefore
            // what IConnectionsModule resolves to, unless a test registers another implementation.
            container.Register(
                Component.For<IApplicationSettingsProvider>().Instance(settings),
                Component.For<INativeInteropInterface>().Instance(native),
                Component.For<IDeviceProdDiff>().ImplementedBy<IxsaraDeviceProdDiff>(),
                Component.For<IKeyStorage>().ImplementedBy<KeyStorage>(),
                Component.For<ILEDManager>().ImplementedBy<LEDManager>(),
                Component.For<IHttpModuleFactory>().AsFactory(),
                Component.For<IDeviceCommandFactory>().ImplementedBy<DeviceCommandFactory>(),
                Component.For<IHTTPRequestAuthenticator>().ImplementedBy<BasicAuthHTTPRequestAuthenticator>()
                    .DependsOn(Dependency.OnValue("apiVersion", HTTPAPIVersion.VER_04)),
                Component.For<IHTTPRequestAuthenticator>().ImplementedBy<LegacyBasicAuthHTTPRequestAuthenticator>(),
                Component.For<IHTTPRequestAuthenticator>().ImplementedBy<NullHTTPRequestAuthenticator>(),
                Component.For<IHTTPServer>().ImplementedBy<HTTPSServer>().Named("HTTPSServer")
                    .DependsOn(Dependency.OnComponent("requestAuthenticator", typeof(BasicAuthHTTPRequestAuthenticator)),
                               Dependency.OnComponent("legacyRequestAuthenticator", typeof(LegacyBasicAuthHTTPRequestAuthenticator))),
                Component.For<IHTTPServer>().ImplementedBy<HTTPServer>().Named("HTTPServer")
                    .DependsOn(Dependency.OnComponent("requestAuthenticator", typeof(NullHTTPRequestAuthenticator))),
                Component.For<IDeviceHeartbeatMonitor>().ImplementedBy<DeviceHeartbeatMonitor>(),
                Component.For<IDesignConverter>().ImplementedBy<DesignConverter>(),
                Component.For<ISFTPManager>().ImplementedBy<SFTPManager>(),
                Component.For<IPersistentSFTPManager>().ImplementedBy<PersistentSFTPManager>().LifestyleTransient(),
                Component.For<IBackgroundPersistentSFTPManager>().ImplementedBy<BackgroundPersistentSFTPManager>().LifestyleTransient(),
                Component.For<AutoReleaseDeviceCommandInterceptor>().LifestyleTransient(),
                Component.For<DeviceUnmountTransaction>().LifestyleTransient(),
                Component.For<DeviceHttpsClient>().LifestyleTransient(),
                Component.For<DeviceCacheTimer>().LifestyleTransient(),
                Classes.From(typeof(DeviceHTTPSPutCommand)).BasedOn<IDeviceCommand>().WithService.Self().LifestyleTransient()
                    .Configure(c => c.Interceptors<AutoReleaseDeviceCommandInterceptor>()),
                Classes.From(typeof(TaskQueryModule), typeof(TaskCancelModule), typeof(QueuePushModule), typeof(DevicePushModule),
                        typeof(BrotherMachinePushModule), typeof(HappyMachinePushModule), typeof(DeviceReadModule), typeof(DevicePullModule),
                        typeof(DeviceBusinessEventModule), typeof(DeviceDebugEventModule))
                    .BasedOn<HttpModuleBase>().WithService.Self().LifestyleTransient(),
                Component.For<ConnectionsModuleV2>().ImplementedBy<ConnectionsModuleV2>().LifestyleTransient(),
                Component.For<ConnectionsModuleV3>().ImplementedBy<ConnectionsModuleV3>().LifestyleTransient(),
                Component.For<ConnectionsModuleV4>().ImplementedBy<ConnectionsModuleV4>().LifestyleTransient(),
                Component.For<IConnectionsModule>().ImplementedBy<LegacyConnectionsModule>().LifestyleTransient().IsFallback()
            );
            // Nothing is resolved here, so no component is built until a test's first Resolve,
            // after it has added its own registrations.
            return container;
        }
    }
}
