/*
 * Converts WifiAuth values to display strings and back; the two switches mirror each other, so
 * each named value round-trips, while anything unmatched on either side falls through to None.
 */
using ElmeTia.Model;

namespace ElmeTia.Utilities
{
    public static class WifiUtils
    {
        /// <summary>
        /// A mapping of security types to strings
        /// </summary>
        /// <param name="securityType"></param>
        /// <returns></returns>
        public static string SecurityTypeToString(WifiAuth securityType)
        {
            switch (securityType)
            {
                case WifiAuth.WEP:
                    return "WEP";
                case WifiAuth.WPA:
                    return "WPA";
                case WifiAuth.WPA2:
                    return "WPA2";
                // WPAEnterprise is written as "WPA2-Enterprise", and StringToSecurityType only
                // recognises that exact text.
                case WifiAuth.WPAEnterprise:
                    return "WPA2-Enterprise";
                // Enum values outside the listed cases also yield "None".
                case WifiAuth.None:
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Converts the string to the specific enum security types.
        /// </summary>
        /// <param name="securityTypeString"></param>
        /// <returns></returns>
        public static WifiAuth StringToSecurityType(string securityTypeString)
        {
            switch (securityTypeString)
            {
                case "WEP":
                    return WifiAuth.WEP;
                case "WPA":
                    return WifiAuth.WPA;
                case "WPA2":
                    return WifiAuth.WPA2;
                case "WPA2-Enterprise":
                    return WifiAuth.WPAEnterprise;
                // Matching is ordinal and case-sensitive, so "wpa2", an empty string or null all
                // give None.
                default:
                    return WifiAuth.None;
            }

        }
    }
}
