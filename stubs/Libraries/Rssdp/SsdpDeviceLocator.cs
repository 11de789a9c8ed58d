// Stand-in for the Rssdp library, written from this program's calls.
// Covers: SsdpDeviceLocator(ISsdpCommunicationsServer) with NotificationFilter,
// SearchAsync(string, TimeSpan), StartListeningForNotifications, StopListeningForNotifications
// and Dispose.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Rssdp.Infrastructure;

namespace Rssdp
{
    /// <summary>
    /// Finds devices with SSDP M-SEARCH and, while listening, hears their NOTIFY announcements.
    /// Owns the communications server and disposes it.
    /// </summary>
    public sealed class SsdpDeviceLocator : IDisposable
    {
        private const string SearchAllTarget = "ssdp:all";

        private readonly ISsdpCommunicationsServer communicationsServer;
        private readonly object searchesLock = new object();
        private readonly List<RunningSearch> searches = new List<RunningSearch>();

        public SsdpDeviceLocator(ISsdpCommunicationsServer communicationsServer)
        {
            this.communicationsServer = communicationsServer ?? throw new ArgumentNullException(nameof(communicationsServer));
            this.communicationsServer.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// When set, notifications whose NT differs are ignored. Null or empty hears all.
        /// </summary>
        public string NotificationFilter { get; set; }

        /// <summary>
        /// Multicasts one M-SEARCH for <paramref name="searchTarget"/> and collects, for
        /// <paramref name="searchWaitTime"/>, the replies with that ST and the matching ssdp:alive
        /// notifications (ssdp:byebye takes a device out again). One entry per USN; replies
        /// without USN or LOCATION are dropped.
        /// </summary>
        public async Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget, TimeSpan searchWaitTime)
        {
            if (string.IsNullOrEmpty(searchTarget))
            {
                throw new ArgumentNullException(nameof(searchTarget));
            }

            // Devices answer within MX seconds; one second is left for the replies to arrive.
            int mx = Math.Clamp((int)searchWaitTime.TotalSeconds - 1, 1, 5);
            string request =
                "M-SEARCH * HTTP/1.1\r\n" +
                $"HOST: {SsdpCommunicationsServer.MulticastAddress}:{SsdpCommunicationsServer.MulticastPort}\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                $"MX: {mx.ToString(CultureInfo.InvariantCulture)}\r\n" +
                $"ST: {searchTarget}\r\n" +
                "\r\n";

            var search = new RunningSearch(searchTarget);
            lock (searchesLock)
            {
                searches.Add(search);
            }

            try
            {
                await communicationsServer.SendMulticastMessageAsync(request).ConfigureAwait(false);
                await Task.Delay(searchWaitTime).ConfigureAwait(false);
            }
            finally
            {
                lock (searchesLock)
                {
                    searches.Remove(search);
                }
            }

            return search.Results();
        }

        /// <summary>
        /// Throws SocketException when the notification port cannot be bound.
        /// </summary>
        public void StartListeningForNotifications()
        {
            communicationsServer.BeginListeningForBroadcasts();
        }

        public void StopListeningForNotifications()
        {
            communicationsServer.StopListeningForBroadcasts();
        }

        public void Dispose()
        {
            communicationsServer.MessageReceived -= OnMessageReceived;
            communicationsServer.Dispose();
        }

        private void OnMessageReceived(object sender, SsdpMessage message)
        {
            if (message.IsSuccessResponse)
            {
                var device = DiscoveredSsdpDevice.FromMessage(message, message.GetHeader("ST"));
                if (device != null)
                {
                    ForMatchingSearches(device.NotificationType, search => search.Add(device));
                }
                return;
            }

            if (!string.Equals(message.Method, "NOTIFY", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string notificationType = message.GetHeader("NT");
            if (!string.IsNullOrEmpty(NotificationFilter) &&
                !string.Equals(notificationType, NotificationFilter, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string subType = message.GetHeader("NTS");
            if (string.Equals(subType, "ssdp:alive", StringComparison.OrdinalIgnoreCase))
            {
                var device = DiscoveredSsdpDevice.FromMessage(message, notificationType);
                if (device != null)
                {
                    ForMatchingSearches(notificationType, search => search.Add(device));
                }
            }
            else if (string.Equals(subType, "ssdp:byebye", StringComparison.OrdinalIgnoreCase))
            {
                string usn = message.GetHeader("USN");
                if (!string.IsNullOrEmpty(usn))
                {
                    ForMatchingSearches(notificationType, search => search.Remove(usn));
                }
            }
        }

        private void ForMatchingSearches(string notificationType, Action<RunningSearch> action)
        {
            lock (searchesLock)
            {
                foreach (var search in searches.Where(search => search.Matches(notificationType)))
                {
                    action(search);
                }
            }
        }

        /// <summary>
        /// The devices one SearchAsync call has collected so far, by USN.
        /// </summary>
        private sealed class RunningSearch
        {
            private readonly string target;
            private readonly Dictionary<string, DiscoveredSsdpDevice> devices = new Dictionary<string, DiscoveredSsdpDevice>();

            public RunningSearch(string target)
            {
                this.target = target;
            }

            public bool Matches(string notificationType)
            {
                return string.Equals(target, SearchAllTarget, StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(target, notificationType, StringComparison.OrdinalIgnoreCase);
            }

            public void Add(DiscoveredSsdpDevice device)
            {
                lock (devices)
                {
                    devices[device.Usn] = device;
                }
            }

            public void Remove(string usn)
            {
                lock (devices)
                {
                    devices.Remove(usn);
                }
            }

            public List<DiscoveredSsdpDevice> Results()
            {
                lock (devices)
                {
                    return devices.Values.ToList();
                }
            }
        }
    }
}
