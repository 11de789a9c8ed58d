/*
 * Builds help page URIs by filling the injected format string with a culture code and the resource
 * looked up for a key.
 */
using System;
using System.Globalization;

namespace ElmeTia.Utilities
{
    public static class HelpUrls
    {
        /// <summary>
        /// Must be set before GetHelpUrl is called, which dereferences it directly.
        /// </summary>
        public static IHelpResources HelpResources { get; set; }

        public static Uri GetHelpUrl(string key)
        {
                    return new Uri(string.Format(HelpResources.HelpUrlFormatString,GetCultureCode(),HelpResources.GetHelpResource(key) ));
        }

        private static string GetCultureCode()
        {
            // A specific culture such as en-US yields its parent, en; a neutral culture yields its
            // own name.
            if (!CultureInfo.CurrentCulture.IsNeutralCulture)
            {
                return CultureInfo.CurrentCulture.Parent.ToString();
            }
            else
            {
                return CultureInfo.CurrentCulture.Name;
            }
        }
    }
}
