using System.Windows;

namespace DraneZa
{
    /// <summary>
    /// Wrapper around Application.Resources so that objects can access the resources using a common interface
    /// </summary>
    public class WPFResourceDictionary : IResourceDictionary
    {
        /// <summary>
        /// Application.Current is null outside a running WPF application, so this only works once
        /// the app exists. The lookup is made on every call, so resources swapped at runtime, such
        /// as for a new language, are picked up. A missing key yields null.
        /// </summary>
        public object this[object key] => Application.Current.Resources[key];
    }
}
