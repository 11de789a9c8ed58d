namespace DraneZa
{
    /// <summary>
    /// This is the only non-static field in the 'DraneZa' namespace.
    ///
    /// Two objects can't use the same secondary WPF.xaml Resource strings file,
    /// so to make it easier we'll abstract all calls to the Resources
    /// in a TheResources object
    ///
    /// Whatever project eventually uses this, WPF or otherwise, needs to set
    /// ResourceDictionary.TheResources to an IResourceDictionary
    /// </summary>
    public static class ResourceDictionary
    {
        /// <summary>
        /// Stays null until the host assigns it. A WPF host assigns a WPFResourceDictionary, and
        /// tests can assign any IResourceDictionary. Every ResManager lookup and every
        /// ResourceStringKeyAttribute reads it, so it must be set before the first of them.
        /// </summary>
        public static IResourceDictionary TheResources
        {
            get;
            set;
        }
    }
}
