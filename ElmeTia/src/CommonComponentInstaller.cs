/*
 * Registers the application's services with a Castle Windsor container at startup. Install first
 * prepares typed-factory support and then registers components in batches. For some services it
 * picks between a real and a Null implementation, and it decides whether the design-transfer
 * components exist at all; it makes these choices once, by asking the injected IProdDiff. Several
 * services have more than one registration, so precedence is set explicitly: IsFallback
 * registrations yield to others, IsDefault ones win, and the HTTP servers are bound to specific
 * authenticators by parameter name. Components with no lifestyle call get Windsor's default
 * singleton lifestyle.
 */
using Castle.Core;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Brother.SNMP;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using System;
using System.Windows.Input;
using ElmeTia.Utilities;
using ElmeTia.View;
using ElmeTia.Model.HTTPSServer.Modules;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.SFTP;
using CommonApp = ElmeTia.Resources.CommonApp;

namespace ElmeTia
{
	public class CommonComponentInstaller : IWindsorInstaller
	{
		/// <summary>
		/// Queried only while registrations are built, so what it reports at Install time fixes the
		/// chosen implementations for the container's lifetime.
		/// </summary>
		private readonly IProdDiff proddiff;

		public CommonComponentInstaller(IProdDiff proddiff)
		{
			this.proddiff = proddiff;
		}

		public virtual void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Comes before the AsFactory registrations further down, which in Windsor need the
			// typed factory facility present in the container.
			container.RegisterTypedFactories();

			// Thirty seconds, bound by parameter name to BrotherMachineDiscoverer's
			// "discoveryInterval" constructor argument below; renaming that parameter would leave
			// the TimeSpan unsatisfied at resolve time.
			TimeSpan discoveryInterval = TimeSpan.FromSeconds(30.0);

			container.Register(Component.For<IHubLocator>().ImplementedBy<HubLocator>());
			container.Register(
				ProddiffedComponentRegistration<IHappyMachineManager, HappyMachineManager, NullHappyMachineManager>(),
				ProddiffedComponentRegistration<IHappyMachineDiscoverer, HappyMachineDiscoverer, NullHappyMachineDiscoverer>(),
				ProddiffedComponentRegistration<IHappyMachineUploader, HappyMachineUploader, NullHappyMachineUploader>()
			);
			// When the feature is absent nothing is registered for these three services, so
			// resolving them, including through IHappyMachineClientFactory, fails in Windsor.
			if (proddiff.HasFeature(ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER)) // only register transfer components if the product supports them
			{
				container.Register(
					Component.For<IMACAddressResolver>().ImplementedBy<MACAddressResolver>(),
					Component.For<IHappyMachineListener>().ImplementedBy<HappyMachineListener>(),
					Component.For<IHappyMachineClient>().ImplementedBy<HappyMachineClient>().LifestyleTransient()
				);
			}
			// AsFactory interfaces get Windsor-generated implementations that resolve from this
			// container. IHTTPRequestAuthenticator has three registrations, and a plain resolve
			// returns the first one, which receives apiVersion VER_04; each server pins its
			// authenticators by constructor parameter name. Every IDeviceCommand is proxied with a
			// fresh AutoReleaseDeviceCommandInterceptor. The HttpModuleBase scan skips
			// IConnectionsModule types. The versioned connection modules are exposed only as their
			// own classes, and IConnectionsModule resolves to LegacyConnectionsModule unless a
			// non-fallback registration exists.
			container.Register(
				Component.For<IViewFactory>().AsFactory(),
				Component.For<IViewModelFactory>().AsFactory(),
				Component.For<IHttpModuleFactory>().AsFactory(),
				Component.For<ISNMPDiscovererFactory>().AsFactory(),
				Component.For<IHappyMachineClientFactory>().AsFactory(),
				Component.For<ISchedulerFactory>().AsFactory(),
				Component.For<IDeviceCommandFactory>().ImplementedBy<DeviceCommandFactory>(),
				Component.For<IConnectionFactory>().ImplementedBy<ConnectionFactory>(),
				Component.For<IWaitCursorFactory>().ImplementedBy<WaitCursorFactory>(),
				Component.For<IMachineLockRegistry>().ImplementedBy<MachineLockRegistry>(),
				Component.For<IHTTPRequestAuthenticator>().ImplementedBy<BasicAuthHTTPRequestAuthenticator>()
					.DependsOn(Dependency.OnValue("apiVersion", HTTPAPIVersion.VER_04)),
				Component.For<IHTTPRequestAuthenticator>().ImplementedBy<LegacyBasicAuthHTTPRequestAuthenticator>(),
				Component.For<IHTTPRequestAuthenticator>().ImplementedBy<NullHTTPRequestAuthenticator>(),
				Component.For<IHTTPServer>().ImplementedBy<HTTPSServer>().Named("HTTPSServer")
					.DependsOn(Dependency.OnComponent("requestAuthenticator", typeof(BasicAuthHTTPRequestAuthenticator)),
								Dependency.OnComponent("legacyRequestAuthenticator", typeof(LegacyBasicAuthHTTPRequestAuthenticator))),
				Component.For<IHTTPServer>().ImplementedBy<HTTPServer>().Named("HTTPServer")
					.DependsOn(Dependency.OnComponent("requestAuthenticator", typeof(NullHTTPRequestAuthenticator))),
				Component.For<IDiscoveryListener>().ImplementedBy<DiscoveryListener>(),
				Component.For<IDeviceListenerEventManager>().ImplementedBy<DeviceListenerEventManager>(),
				Component.For<IESRequestHandler>().ImplementedBy<ESRequestHandler>(),
				Component.For<IDeviceDesignTransferer>().ImplementedBy<DeviceDesignTransferer>(),
				Component.For<INetworkDeviceFinder>().ImplementedBy<NetworkDeviceFinder>(),
				Component.For<IDeviceHeartbeatMonitor>().ImplementedBy<DeviceHeartbeatMonitor>(),
				Component.For<ISerialDeviceFinder>().ImplementedBy<SerialDeviceFinder>(),
				Component.For<IDeviceManager>().ImplementedBy<DeviceManager>(),
				Component.For<IDeviceSelectionHandler>().ImplementedBy<DeviceSelectionHandler>(),
				Component.For<IDeviceUpdateTaskHandler>().ImplementedBy<DeviceUpdateTaskHandler>(),
				Component.For<IDatabase>().ImplementedBy<ElmeTia.Model.Database.Database>(),
				Component.For<IDatabaseSecurity>().ImplementedBy<WindowsDatabaseSecurity>(),
				Component.For<IDesignConverter>().ImplementedBy<DesignConverter>(),
				Component.For<IApplicationUpgrader>().ImplementedBy<EmbroideryHubApplicationUpgrader>(),
				Component.For<IRelayCommandManager>().ImplementedBy<RelayCommandManager>(),
				Component.For<ILEDManager>().ImplementedBy<LEDManager>(),
				Component.For<IKeyStorage>().ImplementedBy<KeyStorage>(),
				Component.For<INetworkAdapterManager>().ImplementedBy<NetworkAdapterManager>(),
				Component.For<ILicenseChecker>().ImplementedBy<LicenseChecker>(),
				Component.For<ISFTPManager>().ImplementedBy<SFTPManager>(),
				Component.For<IDeviceVersionCompatibility>().ImplementedBy<DeviceVersionCompatibility>(),
				Component.For<IBrotherMachineManager>().ImplementedBy<BrotherMachineManager>(),
				Component.For<ISNMPDiscoverer>().ImplementedBy<SNMPDiscoverer>().LifestyleTransient(),
				Component.For<IBrotherMachineDiscoverer>().ImplementedBy<BrotherMachineDiscoverer>().DependsOn(Dependency.OnValue("discoveryInterval", discoveryInterval)),
				Component.For<IDatabaseContext>().ImplementedBy<DatabaseContext>().DependsOn(Dependency.OnValue("filePath", CommonApp.ApplicationDatabasePath)),
				ProddiffedComponentRegistration<IDevicePullRequestHandler, DevicePullRequestHandler, NullDevicePullRequestHandler>(),
				ProddiffedComponentRegistration<IDesignQueue, DesignQueue, NullDesignQueue>(),
				Component.For<IDeviceViewModel>().ImplementedBy<DeviceViewModel>().LifestyleTransient(),
				Component.For<IPersistentSFTPManager>().ImplementedBy<PersistentSFTPManager>().LifestyleTransient(),
				Component.For<IBackgroundPersistentSFTPManager>().ImplementedBy<BackgroundPersistentSFTPManager>().LifestyleTransient(),
				Component.For<IBrotherHttpsClient>().ImplementedBy<BrotherHttpsClient>().LifestyleTransient(),
				Component.For<AutoReleaseDeviceCommandInterceptor>().LifestyleTransient(),
				Component.For<DeviceUnmountTransaction>().LifestyleTransient(),
				Component.For<DeviceHttpClient>().LifestyleTransient(),
				Component.For<DeviceHttpsClient>().LifestyleTransient(),
				Component.For<DeviceCacheTimer>().LifestyleTransient(),
				Component.For<IIntervalScheduler>().ImplementedBy<IntervalScheduler>().LifestyleTransient(),
				FallbackComponentRegistration<IMainWindow, AdvancedMainWindow>().LifestyleTransient(),
				FallbackComponentRegistration<IMainWindowViewModel, AdvancedMainWindowViewModel>().LifestyleTransient(),
				RegisterAllViews(),
				RegisterAllViewModels(),
				WindsorUtils.RegisterAllOfType<IDeviceCommand>(WindsorUtils.ElmeTiaAssembly)
					.Configure(c => c.Interceptors<AutoReleaseDeviceCommandInterceptor>()),
				WindsorUtils.RegisterAllOfType<ICommand>(WindsorUtils.ElmeTiaAssembly),
				WindsorUtils.RegisterAllOfType<HttpModuleBase>(WindsorUtils.ElmeTiaAssembly)
					.If(t => !typeof(IConnectionsModule).IsAssignableFrom(t)),
				Component.For<ConnectionsModuleV2>().ImplementedBy<ConnectionsModuleV2>().LifestyleTransient(),
				Component.For<ConnectionsModuleV3>().ImplementedBy<ConnectionsModuleV3>().LifestyleTransient(),
				Component.For<ConnectionsModuleV4>().ImplementedBy<ConnectionsModuleV4>().LifestyleTransient(),
				Component.For<IConnectionsModule>().ImplementedBy<LegacyConnectionsModule>().LifestyleTransient().IsFallback()
			);
		}



		/// <summary>
		/// Example: a view model in ElmeTia.ViewModel is accepted, while one in
		/// ElmeTia.ViewModel.DesignTimeViewModels is rejected; the test is on the namespace's
		/// ending text only.
		/// </summary>
		protected bool ViewModelTypeFilter(Type type)
		{
			return typeof(IViewModel).IsAssignableFrom(type) && !type.Namespace.EndsWith( "DesignTimeViewModels" );
		}

		/// <summary>
		/// Names the component by the implementation's simple class name and marks it default, so
		/// it wins over other TInterface registrations regardless of order.
		/// </summary>
		protected ComponentRegistration<TInterface> DefaultComponentRegistration<TInterface, TImplementation>()
			where TInterface : class
			where TImplementation : TInterface
		{
			return Component.For<TInterface>().ImplementedBy<TImplementation>().Named(typeof(TImplementation).Name).IsDefault();
		}

		/// <summary>
		/// Same naming as DefaultComponentRegistration, but Windsor uses it for TInterface only
		/// when no non-fallback component for that service is registered.
		/// </summary>
		private ComponentRegistration<TInterface> FallbackComponentRegistration<TInterface, TImplementation>()
			where TInterface : class
			where TImplementation : TInterface
		{
			return Component.For<TInterface>().ImplementedBy<TImplementation>().Named(typeof(TImplementation).Name).IsFallback();
		}

		/// <summary>
		/// Decided once per service at registration time; e.g. if
		/// ProductSupportsType(typeof(IDesignQueue)) is false, IDesignQueue resolves to
		/// NullDesignQueue for the container's lifetime.
		/// </summary>
		private ComponentRegistration<TInterface> ProddiffedComponentRegistration<TInterface, TImplementation, TFallbackImplementation>()
			where TInterface : class
			where TImplementation : TInterface
			where TFallbackImplementation : TInterface
		{
			if (proddiff.ProductSupportsType(typeof(TInterface)))
			{
				return Component.For<TInterface>().ImplementedBy<TImplementation>(); // component registration
			}
			else
			{
				return Component.For<TInterface>().ImplementedBy<TFallbackImplementation>(); // component registration
			}
		}


		/// <summary>
		/// Views are fallbacks, so any non-fallback registration of the same service takes
		/// precedence.
		/// </summary>
		private BasedOnDescriptor RegisterAllViews()
		{
			return WindsorUtils.RegisterAllOfTypeFromInterface<View.IView>( WindsorUtils.ElmeTiaAssembly )
				.Configure(component => component.IsFallback());
		}

		/// <summary>
		/// Being transient, each resolution yields a new view model instance.
		/// </summary>
		private BasedOnDescriptor RegisterAllViewModels()
		{
			return Classes.FromThisAssembly().IncludeNonPublicTypes().Pick() // pick all that match our filter below
				.If(ViewModelTypeFilter) // any type implementing IViewModel that doesn't reside in the DesignTimeViewModels namespace
				.LifestyleTransient()
				.WithService.FromInterface(typeof(IViewModel)) // don't register for class type, only for interface IViewModel
				.Configure(component => component.IsFallback()); // register as fallback, allowing other registrations to take precedence
		}

	}
}
