using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ElmeTia.Model;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElmeTia.Tests
{
    public class DiscoveryListenerTests
    {
        /// <summary>
        /// Run cannot start here (it may show a WPF message box when no port is free), so the test
        /// hands the listener a bound socket and runs its receive loop, as Run does once bound.
        /// </summary>
        [Fact]
        public async Task AVersion2RequestForThisServerGetsItsNameAndApiVersion()
        {
            var native = new NativeEngineStandIn();
            var listener = new DiscoveryListener(new TestSettings(), native);
            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            typeof(DiscoveryListener).GetField("listener", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(listener, socket);
            _ = Task.Run(() => typeof(DiscoveryListener).GetMethod("ListenThread", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(listener, null));

            using var otherServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var designSoftware = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            await SendAsync(otherServer, socket, "another server");
            // A request naming a port outside the valid range gets no reply and leaves the loop
            // listening.
            await SendAsync(otherServer, socket, native.GetEmbroideryHubServerName(), 70000);
            await SendAsync(designSoftware, socket, native.GetEmbroideryHubServerName());

            var reply = JObject.Parse(Encoding.UTF8.GetString((await designSoftware.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer));
            Assert.Equal(2, (int)reply["version"]);
            Assert.Equal(native.GetEmbroideryHubServerName(), (string)reply["serverName"]);
            Assert.Equal((int)HTTPAPIVersion.VER_04, (int)reply["apiVersion"]);
            Assert.Equal(0, otherServer.Available);
        }

        private static Task SendAsync(UdpClient client, UdpClient hub, string serverName, int? port = null)
        {
            var request = JsonConvert.SerializeObject(new
            {
                version = 2,
                port = port ?? ((IPEndPoint)client.Client.LocalEndPoint).Port,
                serverName,
                instanceID = Guid.NewGuid().ToString()
            });
            var bytes = Encoding.UTF8.GetBytes(request);
            return client.SendAsync(bytes, bytes.Length, (IPEndPoint)hub.Client.LocalEndPoint);
        }
    }
}
