using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The HTTPS API for the design software through Ceen on 127.0.0.1, with the hub certificate
    /// and credentials checked by the native engine. The request handler gets no device manager
    /// or machine managers: DeviceManager needs WPF, and no interface double of it can load here
    /// (its collection view type is WPF's), so only requests the handler turns away before reaching
    /// a device run here.
    /// </summary>
    public class HttpsServerTests : IDisposable
    {
        private readonly NativeEngineStandIn native = new NativeEngineStandIn();
        private readonly WindsorContainer container;
        private readonly HttpClient designSoftware;

        public HttpsServerTests()
        {
            var settings = new TestSettings { SecureServerPort = FreePort() };
            var keys = new KeyStorageDouble(native);
            container = HubContainer.Create(settings, native, keys);
            container.Register(Component.For<IESRequestHandler>().Instance(new ESRequestHandler(null, null, null, null, native, null, null)));
            container.Resolve<IHTTPServer>("HTTPSServer").Run();
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificate.Thumbprint == keys.HubHTTPSCertificate.Thumbprint
            };
            designSoftware = new HttpClient(handler) { BaseAddress = new Uri($"https://127.0.0.1:{settings.SecureServerPort}/") };
            designSoftware.DefaultRequestHeaders.Authorization = Credentials(native.ClientUserName);
        }

        public void Dispose()
        {
            designSoftware.Dispose();
            container.Dispose();
        }

        [Fact]
        public async Task BadCredentialsAreForbiddenAndRequestsMissingAFieldUnprocessable()
        {
            var task = XElement.Parse(await GetOnceListening("v4/task?taskGUID=" + Guid.NewGuid()));
            Assert.Equal("Unknown", task.Element("TaskState").Value);

            var request = new HttpRequestMessage(HttpMethod.Get, "v4/task?taskGUID=" + Guid.NewGuid());
            request.Headers.Authorization = Credentials(Guid.NewGuid().ToByteArray());
            Assert.Equal(HttpStatusCode.Forbidden, (await designSoftware.SendAsync(request)).StatusCode);

            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(new byte[] { 1 });
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file", "rose.EMB");
            Assert.Equal((HttpStatusCode)422, (await designSoftware.PostAsync("v4/devicePush", form)).StatusCode);
            form = new MultipartFormDataContent { { new StringContent("D1"), "fileNames" } };
            Assert.Equal((HttpStatusCode)422, (await designSoftware.PostAsync("v4/deviceRead", form)).StatusCode);
        }

        private async Task<string> GetOnceListening(string route)
        {
            // The listener starts in the background, so the first request may come too early.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return await designSoftware.GetStringAsync(route);
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    await Task.Delay(50);
                }
            }
        }

        private AuthenticationHeaderValue Credentials(byte[] userName)
        {
            var pair = Convert.ToBase64String(userName) + ":" + Convert.ToBase64String(native.ClientPassword);
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(pair)));
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
