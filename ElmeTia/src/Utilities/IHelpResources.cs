namespace ElmeTia.Utilities
{
    /// <summary>
    /// Keys passed to GetHelpResource identify help topics, and the format string turns a topic
    /// into a URL.
    /// </summary>
    public interface IHelpResources
    {
        /// <summary>
        /// Gets the format string for constructing URLs to specific help topics.
        /// </summary>
        string HelpUrlFormatString { get; }

        /// <summary>
        /// Gets the online help resource for the topic with the specified key.
        /// </summary>
        /// <param name="key">The key of the help topic.</param>
        /// <returns>The help resource associated with the topic with the specified key.</returns>
        string GetHelpResource(string key);
    }
}
