using ElmeTia.Model.Interop;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Help topics for <see cref="HelpUrls"/>: the URL format is the native engine's online help
    /// URL, read once here, and a topic's resource is its id.
    /// </summary>
    public class HelpResources : IHelpResources
    {
        public HelpResources(INativeInteropInterface nativeInterop)
        {
            HelpUrlFormatString = nativeInterop.GetOnlineHelpURL();
        }

        public string HelpUrlFormatString { get; }

        public string GetHelpResource(string key)
        {
            return key;
        }
    }
}
