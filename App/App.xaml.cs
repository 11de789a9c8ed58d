using System.Runtime.InteropServices;
using System.Windows;
using DraneZa;
using ElmeTia.Logging;
using ElmeTia.Resources;
using ElmeTia.Utilities;

// WPFUtils names the single-instance mutex after this GUID.
[assembly: Guid("6f1d2c4a-8b3e-4f7a-9c15-2e8d7b0a4c61")]

namespace ElmeTia.App
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.SetLogger(new CompositeLogger(new ILogger[] { new FileLogger(CommonApp.ApplicationLogPath), new ConsoleLogger() }));
            DraneZa.ResourceDictionary.TheResources = new WPFResourceDictionary();
            Utilities.Dispatcher.TheDispatcher = new WPFAppDispatcher();
        }
    }
}
