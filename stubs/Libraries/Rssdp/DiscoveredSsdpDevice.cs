// Stand-in for the Rssdp library, written from this program's calls.
// Covers: DiscoveredSsdpDevice (Usn, NotificationType, DescriptionLocation,
// GetDeviceInfo(HttpClient)) and SsdpRootDevice (Location, SerialNumber) read from the UPnP
// device description.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Rssdp.Infrastructure;

namespace Rssdp
{
    /// <summary>
    /// A device that answered a search or announced itself.
    /// </summary>
    public sealed class DiscoveredSsdpDevice
    {
        private DiscoveredSsdpDevice(string usn, string notificationType, Uri descriptionLocation)
        {
            Usn = usn;
            NotificationType = notificationType;
            DescriptionLocation = descriptionLocation;
        }

        /// <summary>
        /// The unique service name (USN header).
        /// </summary>
        public string Usn { get; }

        /// <summary>
        /// The ST of a search reply, or the NT of a notification.
        /// </summary>
        public string NotificationType { get; }

        /// <summary>
        /// Where the device description is served (LOCATION header).
        /// </summary>
        public Uri DescriptionLocation { get; }

        /// <summary>
        /// Downloads and reads the device description. A failed request throws
        /// HttpRequestException; a body that is not XML throws XmlException.
        /// </summary>
        public async Task<SsdpRootDevice> GetDeviceInfo(HttpClient downloadHttpClient)
        {
            using var response = await downloadHttpClient.GetAsync(DescriptionLocation).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            string description = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return SsdpRootDevice.Parse(DescriptionLocation, description);
        }

        /// <summary>
        /// Null when the message lacks a USN or an absolute LOCATION.
        /// </summary>
        internal static DiscoveredSsdpDevice FromMessage(SsdpMessage message, string notificationType)
        {
            string usn = message.GetHeader("USN");
            string location = message.GetHeader("LOCATION");
            if (string.IsNullOrEmpty(usn) || !Uri.TryCreate(location, UriKind.Absolute, out var descriptionLocation))
            {
                return null;
            }
            return new DiscoveredSsdpDevice(usn, notificationType, descriptionLocation);
        }
    }

    /// <summary>
    /// The root device of a UPnP device description (root/device).
    /// </summary>
    public sealed class SsdpRootDevice
    {
        private SsdpRootDevice(Uri location, string serialNumber)
        {
            Location = location;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// The address the description was read from.
        /// </summary>
        public Uri Location { get; }

        /// <summary>
        /// root/device/serialNumber, or null when the description has none.
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// Elements are matched by local name, so any namespace prefix is accepted.
        /// </summary>
        internal static SsdpRootDevice Parse(Uri location, string description)
        {
            var root = XDocument.Parse(description).Root;
            var device = root?.Elements().FirstOrDefault(element => element.Name.LocalName == "device");
            var serialNumber = device?.Elements().FirstOrDefault(element => element.Name.LocalName == "serialNumber");
            return new SsdpRootDevice(location, serialNumber?.Value.Trim());
        }
    }
}
