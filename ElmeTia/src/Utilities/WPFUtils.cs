using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// WPF UI Utilities class
    /// </summary>
    public static class WPFUtils
    {
        /// <summary>
        /// The show command that restores a minimized window
        /// </summary>
        private const int SwRestore = 9;

        /// <summary>
        /// The application global unique ID
        /// </summary>
        private static readonly string appGuid;

        /// <summary>
        /// The application mutex
        /// </summary>
        private static readonly Mutex appMutex;

        /// <summary>
        /// Initialises the <see cref="WPFUtils"/> class.
        /// </summary>
        static WPFUtils()
        {
            // The mutex name comes from the entry assembly's GuidAttribute; without one, no mutex
            // is created.
            appGuid = GetAssemblyGuid(Assembly.GetEntryAssembly());
            
            if(!string.IsNullOrEmpty(appGuid))
            {
                // The Global\ prefix makes the mutex visible across logon sessions. For a GUID G
                // the name is Global\{G}.
                var appMutexName = $@"Global\{{{appGuid}}}";

                // Everyone gets full control, so a process running as another user can open the
                // same mutex instead of failing with access denied.
                var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                var securitySettings = new MutexSecurity();
                securitySettings.AddAccessRule(allowEveryoneRule);

                // Not owned on creation; ownership is only taken in HubAlreadyRunningLocally.
                // Whether the mutex was newly created is ignored.
                appMutex = MutexAcl.Create(false, appMutexName, out _, securitySettings);
            }
        }
        /// <summary>
        /// Gets the application data path.
        /// </summary>
        /// <returns>A fully qualified path to the application data</returns>
        public static string GetApplicationDataPath()
        {
            //get the exe configuration file path
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            //return the directory path from the full file path
            return Path.GetDirectoryName(config.FilePath);
        }

        /// <summary>
        /// Gets the parent window.
        /// </summary>
        /// <param name="depObj">The dependency object.</param>
        /// <returns></returns>
        public static Window GetParentWindow(DependencyObject depObj)
        {
            // Walks up the visual tree, starting with the object itself, until a Window is
            // reached.
            var parent = depObj;
            while (parent != null && !(parent is Window))
                parent = VisualTreeHelper.GetParent(parent);

            return parent as Window;
        }

        /// <summary>
        /// Finds the parent.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                return null;

            // Unlike GetParentWindow, the element itself is never returned; the search starts at
            // its parent and gives null at the tree root.
            do
            {
                element = VisualTreeHelper.GetParent(element);
                if (element == null)
                    return null;
            } while (!(element is T));

            return element as T;
        }

        /// <summary>
        /// Finds the child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        /// <param name="childName">Name of the child.</param>
        /// <returns></returns>
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null)
                return null;

            T foundChild = null;

            // Depth-first: a child that isn't T is searched recursively before its later siblings
            // are checked.
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A T child whose name doesn't match is not searched further, so a named match
                // nested inside it is not found.
                if (!(child is T))
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // With a name given, only FrameworkElements can match; other T children are
                    // passed over.
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Finds the last child at mouse position.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static DependencyObject FindLastChildAtMousePosition(DependencyObject parent)
        {
            // Descends one level at a time into the first child reporting IsMouseOver, until no
            // child does; returns parent itself when none does.
            var result = parent;
            var found = true;

            while (found)
            {
                found = false;

                var childrenCount = VisualTreeHelper.GetChildrenCount(result);
                for (var i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(result, i);

                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.IsMouseOver)
                    {
                        found = true;
                        result = child;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Indicates whether another application instance with the same global unique ID
        /// is already running locally
        /// </summary>
        /// <returns>Whether the hub is already running locally</returns>
        public static bool HubAlreadyRunningLocally()
        {
            // Timeout 0 makes this a non-blocking test. A successful wait keeps ownership for this
            // process, which is what makes later instances see true.
            try
            {
                // Try and get the ownership of the global application mutex
                if (appMutex != null && !appMutex.WaitOne(0, false))
                    // We didn't get the mutex, another process is already running
                    return true;
            }
            catch (AbandonedMutexException)
            {
                // The mutex is available as the abandoned instance got killed
                return false;
            }

            // The mutex is available
            return false;
        }

        /// <summary>
        /// Brings to front the already executing hub application bases on global unique ID
        /// </summary>
        public static void ShowRunningApp()
        {
            // Get references to currently running process (current instance) and
            // to all other instances of this application running on this machine
            var currentProcess = Process.GetCurrentProcess();
            // Candidates are found by executable file name, then confirmed by assembly GUID, so an
            // instance started from a differently named file is not found.
            var allProcessesWithThisName = 
                Process.GetProcessesByName(Path.GetFileNameWithoutExtension(
                    Assembly.GetEntryAssembly().Location));
            
            // Go through all processes of this application
            foreach (var process in allProcessesWithThisName.Where(process => process.Id != currentProcess.Id))
            {
                // We found another instance, check whether represents the same running application
                try
                {
                    // MainModule and LoadFrom can throw for processes of another user or bitness;
                    // the catch skips such processes and moves to the next. On .NET the main module
                    // is the native launcher; the assembly is the .dll beside it.
                    var assemblyGuid = GetAssemblyGuid(Assembly.LoadFrom(Path.ChangeExtension(process.MainModule.FileName, ".dll")));
                    
                    // If this is the instance we are looking for bring it to front and return
                    if(appGuid != assemblyGuid) 
                        continue;
                    
                    // Only the first matching instance is brought forward.
                    BringProcessToFront(process);
                    break;
                }
                catch
                {
                    // Ignored
                }
            }
        }

        /// <summary>
        /// Gets the assembly global unique ID
        /// </summary>
        /// <param name="assembly">The assembly</param>
        /// <returns>The assembly GUID as string</returns>
        private static string GetAssemblyGuid(Assembly assembly)
        {
            if(assembly == null)
                return null;

            // Get the ID of the assembly, which is defined by the GUID attribute
            var attributes = assembly.GetCustomAttributes(typeof(GuidAttribute),false);
            if(attributes.Length < 1)
                return null;
            
            return (attributes.GetValue(0) as GuidAttribute)?.Value;
        }

        /// <summary>
        /// Brings the defined process to the front - including restore from minimized state
        /// </summary>
        /// <param name="process">The process to bring to front</param>
        private static void BringProcessToFront(Process process)
        {
            // Check if the window is minimized
            var handle = process.MainWindowHandle;
            // A minimized window is restored first; bringing it to the foreground alone leaves it
            // minimized.
            if(NativeMethods.IsIconic(handle))
            {
                // Restore the window
                NativeMethods.ShowWindow(handle, SwRestore);
            }

            // Bring to the foreground
            NativeMethods.SetForegroundWindow(handle);
        }
    }
}
