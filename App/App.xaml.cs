using System;
using System.Runtime.InteropServices;
using System.Windows;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DraneZa;
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.Resources;
using ElmeTia.Utilities;
using ElmeTia.View;

// WPFUtils names the single-instance mutex after this GUID.
[assembly: Guid("6f1d2c4a-8b3e-4f7a-9c15-2e8d7b0a4c61")]

namespace ElmeTia.App
{
    /// <summary>
    /// The program's start: creates the real classes, starts the services and shows the main
    /// window. The native engine's security check comes first; without it the program ends.
    /// </summary>
    public partial class App : Application
    {
        private WindsorContainer container;
        private IMainWindow mainWindow;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.SetLogger(new CompositeLogger(new ILogger[] { new FileLogger(CommonApp.ApplicationLogPath), new ConsoleLogger() }));
            DraneZa.ResourceDictionary.TheResources = new WPFResourceDictionary();
            Utilities.Dispatcher.TheDispatcher = new WPFAppDispatcher();

            if (WPFUtils.HubAlreadyRunningLocally())
            {
                Utilities.MessageBox.ShowInfo(ResManager.GetString(StrKeys.IDS_HUB_RUNNING_LOCALLY));
                WPFUtils.ShowRunningApp();
                Shutdown();
                return;
            }

            var interop = new NativeInteropInterface();
            try
            {
                interop.Load();
                interop.InitializeSecurity();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "The native engine could not be started.");
                Utilities.MessageBox.ShowError(ex.Message);
                Shutdown();
                return;
            }
            HelpUrls.HelpResources = new HelpResources(interop);

            var prodDiff = new ProdDiff(interop);
            container = new WindsorContainer();
            // View models build their commands in their constructors; property injection would
            // replace the ones they subscribed to.
            WindsorUtils.DisablePropertyInjection(container);
            container.Register(
                Component.For<INativeInteropInterface>().Instance(interop),
                Component.For<IProdDiff>().Instance(prodDiff),
                Component.For<IDeviceProdDiff>().ImplementedBy<IxsaraDeviceProdDiff>(),
                Component.For<IApplicationSettingsProvider>().ImplementedBy<ApplicationSettingsProvider>());
            container.Install(new CommonComponentInstaller(prodDiff));

            container.Resolve<IApplicationUpgrader>().ApplicationUpgrade();

            container.Resolve<IHTTPServer>("HTTPSServer").Run();
            container.Resolve<IHTTPServer>("HTTPServer").Run();
            container.Resolve<IDiscoveryListener>().Run();
            _ = container.Resolve<ILicenseChecker>().RunAsync();
            // Their constructors subscribe the barcode-pull and design-software handlers.
            container.Resolve<IDevicePullRequestHandler>();
            container.Resolve<IDeviceDesignTransferer>();
            var hubLocator = container.Resolve<IHubLocator>();
            hubLocator.HubLocated += HubLocated;
            hubLocator.BeginBackgroundSearch();

            mainWindow = container.Resolve<IMainWindow>();
            MainWindow = (Window)mainWindow;
            mainWindow.ShowWindow();
        }

        /// <summary>
        /// Another hub answered on the network; this one says so and ends.
        /// </summary>
        private void HubLocated(object sender, EventArgs e)
        {
            Utilities.Dispatcher.TheDispatcher.Invoke(() =>
            {
                Utilities.MessageBox.ShowInfo(ResManager.GetString(StrKeys.IDS_HUB_RUNNING_ON_NETWORK));
                Shutdown();
            });
        }

        /// <summary>
        /// Releasing the window disposes its view models; disposing the container stops the HTTP
        /// servers and disposes the other services.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (container != null)
            {
                container.Release(mainWindow);
                container.Dispose();
            }
            base.OnExit(e);
        }
    }
}
