// Stand-in for the hub device's SSDP side, which is not rebuilt: it answers M-SEARCH requests for
// its device type that reach 239.255.255.250:1900 through the loopback interface (the group is
// joined on 127.0.0.1 only, so nothing is heard from or sent to the network), and serves the UPnP
// device description, whose serialNumber is the device ID, over HTTP on a free loopback port.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElmeTia.Stubs.Hosts
{
    public class DeviceSsdpResponder : IAsyncDisposable
    {
        private static readonly IPAddress Group = IPAddress.Parse("239.255.255.250");
        private const int SsdpPort = 1900;

        private readonly string deviceID;
        private readonly string deviceType;
        private readonly Socket socket;
        private readonly WebApplication app;
        private string location;

        public DeviceSsdpResponder(string deviceID, string deviceType)
        {
            this.deviceID = deviceID;
            this.deviceType = deviceType;

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, SsdpPort));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, IPAddress.Loopback));

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, 0));
            app = builder.Build();
            app.Run(context =>
            {
                context.Response.ContentType = "text/xml";
                return context.Response.WriteAsync(Description());
            });
        }

        public async Task StartAsync()
        {
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            location = address.TrimEnd('/') + "/description.xml";
            _ = Task.Run(AnswerSearchesAsync);
        }

        public async ValueTask DisposeAsync()
        {
            socket.Dispose();
            await app.StopAsync();
            await app.DisposeAsync();
        }

        private string Description()
        {
            return "<?xml version=\"1.0\"?>" +
                   "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
                   "<specVersion><major>1</major><minor>0</minor></specVersion>" +
                   $"<device><deviceType>{deviceType}</deviceType><friendlyName>hub</friendlyName>" +
                   $"<serialNumber>{deviceID}</serialNumber><UDN>uuid:{deviceID}</UDN></device>" +
                   "</root>";
        }

        /// <summary>
        /// Answers each M-SEARCH for this device type (or ssdp:all) with a unicast reply to the
        /// sender, until the socket is closed.
        /// </summary>
        private async Task AnswerSearchesAsync()
        {
            var buffer = new byte[8192];
            while (true)
            {
                SocketReceiveFromResult received;
                try
                {
                    received = await socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }

                var lines = Encoding.UTF8.GetString(buffer, 0, received.ReceivedBytes).Split("\r\n");
                var target = lines.FirstOrDefault(line => line.StartsWith("ST:", StringComparison.OrdinalIgnoreCase))?.Substring(3).Trim();
                // Only the first line and the ST header are checked here. MAN and MX are not read,
                // unlike the UPnP discovery rules, which ask a search to carry MAN "ssdp:discover"
                // and the device to wait a random time of up to MX seconds before it replies.
                if (!lines[0].StartsWith("M-SEARCH") || (target != deviceType && target != "ssdp:all"))
                {
                    continue;
                }

                // One reply goes out, with this device type as ST, even for ssdp:all. A UPnP
                // device answers ssdp:all with several responses, among them one for
                // upnp:rootdevice and one for its uuid, and each carries a SERVER header, which
                // this reply leaves out.
                var reply = Encoding.UTF8.GetBytes(
                    "HTTP/1.1 200 OK\r\n" +
                    "CACHE-CONTROL: max-age=1800\r\n" +
                    "EXT:\r\n" +
                    $"LOCATION: {location}\r\n" +
                    $"ST: {deviceType}\r\n" +
                    $"USN: uuid:{deviceID}::{deviceType}\r\n" +
                    "\r\n");
                try
                {
                    await socket.SendToAsync(new ArraySegment<byte>(reply), SocketFlags.None, received.RemoteEndPoint);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
            }
        }
    }
}
