// Stand-in for the hub device, which is not rebuilt: its HTTP API on port 3000 (GET api/info,
// no authentication) and its HTTPS API on port 8443 (basic authentication, its own self-signed
// certificate). PUT and POST keep the body per endpoint and GET answers from what was kept; a test
// may make the next calls to an endpoint fail. It also posts device events to the hub's HTTP
// server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElmeTia.Stubs.Hosts
{
    public class DeviceStandIn : IAsyncDisposable
    {
        public class Request
        {
            public string Method;
            public string Endpoint;
            public string Body;
            public bool Secure;
        }

        private readonly WebApplication app;
        private readonly ConcurrentDictionary<string, string> state = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Queue<int>> failures = new ConcurrentDictionary<string, Queue<int>>();
        private int eventId;

        public string DeviceID { get; }
        public string UserName { get; }
        public string Password { get; }
        public IPAddress Address { get; }
        public X509Certificate2 Certificate { get; } = Certificates.CreateSelfSigned("device");
        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public DeviceStandIn(string deviceID, string userName, string password, string firmwareVersion = "1.2.3")
        {
            DeviceID = deviceID;
            UserName = userName;
            Password = password;
            Address = IPAddress.Loopback;
            state["info"] = JsonConvert.SerializeObject(new
            {
                deviceId = deviceID,
                model = "hub",
                hwVersion = "1",
                fwVersion = firmwareVersion,
                uuid = Guid.NewGuid().ToString(),
                ip = Address.ToString(),
                flashChip = "flash",
                securityLevel = "rootAccess"
            });

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(Address, 3000);
                options.Listen(Address, 8443, listen => listen.UseHttps(Certificate));
            });
            app = builder.Build();
            app.Run(HandleAsync);
        }

        public Task StartAsync() => app.StartAsync();

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        /// <summary>The JSON the device keeps for an endpoint, or null.</summary>
        public JObject Get(string endpoint) => state.TryGetValue(endpoint, out var json) ? JObject.Parse(json) : null;

        public void Set(string endpoint, object body) => state[endpoint] = JsonConvert.SerializeObject(body);

        /// <summary>The next calls to the endpoint answer with these status codes, in order.</summary>
        public void Fail(string endpoint, params int[] statusCodes)
        {
            failures[endpoint] = new Queue<int>(statusCodes);
        }

        /// <summary>Posts an event to the hub's device-event server, as the device does.</summary>
        public async Task<HttpResponseMessage> PostEventAsync(int hubPort, string type, string supplemental = "", DateTime? time = null)
        {
            var body = JsonConvert.SerializeObject(new
            {
                id = ++eventId,
                deviceId = DeviceID,
                time = (time ?? DateTime.UtcNow).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                type,
                supplemental
            });
            using var client = new HttpClient();
            return await client.PostAsync($"http://{Address}:{hubPort}/api/event", new StringContent(body, Encoding.UTF8, "application/json"));
        }

        private async Task HandleAsync(HttpContext context)
        {
            var path = context.Request.Path.Value ?? "";
            var secure = context.Request.IsHttps;
            var body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
            if (!path.StartsWith("/api/"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var endpoint = path.Substring("/api/".Length);
            Requests.Enqueue(new Request { Method = context.Request.Method, Endpoint = endpoint, Body = body, Secure = secure });

            if (!secure && !(context.Request.Method == "GET" && endpoint == "info"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (secure && context.Request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)))
            {
                // This 401 has no WWW-Authenticate header, which HTTP requires of a 401 response.
                // A client therefore gets no challenge and must send its credentials without being
                // asked.
                context.Response.StatusCode = 401;
                return;
            }
            if (failures.TryGetValue(endpoint, out var queue) && queue.Count > 0)
            {
                lock (queue)
                {
                    context.Response.StatusCode = queue.Dequeue();
                }
                return;
            }

            string reply = "{}";
            switch (context.Request.Method)
            {
                case "GET":
                    if (!state.TryGetValue(endpoint, out reply))
                    {
                        context.Response.StatusCode = 404;
                        return;
                    }
                    break;
                case "PUT":
                case "POST":
                    state[endpoint] = string.IsNullOrEmpty(body) ? "{}" : body;
                    break;
                case "DELETE":
                    state.TryRemove(endpoint, out _);
                    break;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply);
        }
    }
}
