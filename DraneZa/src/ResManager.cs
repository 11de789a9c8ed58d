/*
 * Fetches strings from the shared ResourceDictionary.TheResources, which must be set before any
 * call, throwing InvalidResourceException when a lookup yields null; it can also format them or
 * set the thread culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace DraneZa
{
    /// <summary>
    /// Resource manager for accessing resource strings in a wpf and Test environment
    /// </summary>
    public static class ResManager
    {
        public static string GetString(string key) => ResourceDictionary.TheResources[key]?.ToString() ?? throw new InvalidResourceException("Resource not found: " + key);

        public static string[] GetStrings(string[] keys)
        {
            // Keys are resolved in order, and the first missing one throws, so no partial array is
            // returned.
            return keys.Select(key => GetString(key)).ToArray();
        }

        public static string GetFormattedString(string key, params object[] args)
        {
            string baseString = ResourceDictionary.TheResources[key]?.ToString() ?? throw new InvalidResourceException("Resource not found: " + key);

            try
            {
                // An unclosed brace or too few args, e.g. {2} with only two args, makes
                // String.Format throw FormatException, and the raw pattern is returned instead.
                string formattedString = String.Format(baseString, args);
                return formattedString;
            }
            catch (FormatException)
            {
                // just return the not-properly-formatted string
                return baseString;
            }
        }

        public static void SetApplicationLocale(string cultureName)
        {
            var culture = new CultureInfo(cultureName);

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
