using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using System.Data.SQLite;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Database;
using ElmeTia.Model.Happy;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The hub's servers as the installer joins them: the HTTPS API for the design software and
    /// the device-event server through Ceen on 127.0.0.1, the design transferer and the barcode
    /// pull handler over SFTP to OpenSSH on 127.0.0.1:22, with the device stand-in answering the
    /// unmount and remount calls.
    /// </summary>
    [Collection("Device")]
    public class HubServerTests : IAsyncLifetime
    {
        private const string Password = "device-secret";

        // Free ports: a listening port closed by the previous test stays taken while its
        // connections wait out TIME_WAIT.
        private readonly TestSettings settings = new TestSettings { ServerPort = FreePort(), SecureServerPort = FreePort() };
        private readonly NativeEngineStandIn native = new NativeEngineStandIn();
        private readonly DeviceStandIn deviceStandIn = new DeviceStandIn("D1", new IxsaraDeviceProdDiff().DeviceBasicAuthUsername, Password);
        /// <summary>
        /// The queue-push test reads its Designs, and the barcode test adds a design to it
        /// directly.
        /// </summary>
        private readonly DesignQueueDouble queue = new DesignQueueDouble();
        /// <summary>
        /// A new GUID file name for each test instance, so no two tests share a database;
        /// DisposeAsync deletes it.
        /// </summary>
        private readonly string databasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// The one device the DeviceManagerDouble hands out. Tests change MemorySize and
        /// AutoDeletionOnPull on this same object and read back OutputFileType and RotateDesign
        /// after the hub has acted on it.
        /// </summary>
        private readonly DeviceModel device;
        /// <summary>
        /// Created in InitializeAsync because it needs the hub's SSH public key from the container;
        /// it may still be null on dispose if initialization failed early.
        /// </summary>
        private SftpServer sftp;
        private readonly DatabaseContext databaseContext;
        private readonly WindsorContainer container;
        private HttpClient designSoftware;

        public HubServerTests()
        {
            device = new DeviceModel("D1")
            {
                Name = "Front hub",
                NetworkConnection = new DeviceNetworkConnection("127.0.0.1", Password, deviceStandIn.Certificate),
                OutputFileType = new OutputFileTypeData("Tajima DST", ".DST"),
                OutputFolder = "EMB/embf/",
                MemorySize = 1000000,
            };
            databaseContext = new DatabaseContext(databasePath, new NullDatabaseSecurity());
            var database = new Database(databaseContext);
            // One machine of each kind is seeded so v4/connections has a BrotherMachines and a
            // HappyMachines entry to list; the connections test reads the MAC address back as the
            // machine's ID.
            database.InsertOrUpdateBrotherMachine(new BrotherMachine("Sewing room", "AA:BB:CC:DD:EE:FF", null, MachineConnectionNetworkStatus.Disconnected,
                10, 1, "PR1055X", "Brother", true, "4.6", 32000000, 1000, 5000000, new OutputFileTypeData("Brother PES", ".PES")));
            database.InsertOrUpdateHappyMachine(new HappyMachine("Back room", "11:22:33:44:55:66", MachineConnectionNetworkStatus.Disconnected, null,
                12, 2, "HCS3", false, new OutputFileTypeData("Happy TAP", ".TAP")));

            // Create supplies the hub's own registrations; the Register call adds the database,
            // the doubles and the managers the servers need beside them.
            container = HubContainer.Create(settings, native);
            container.Register(
                Component.For<IDatabase>().Instance(database),
                // Doubles: DeviceManager and DesignQueue need WPF collection views; the Brother
                // discoverer would broadcast SNMP every 30 s, and no Happy machine dials in here.
                Component.For<IDeviceManager>().Instance(new DeviceManagerDouble(device)),
                Component.For<IDesignQueue>().Instance(queue),
                Component.For<IBrotherMachineDiscoverer>().ImplementedBy<NoBrotherMachineOnline>(),
                Component.For<IHappyMachineDiscoverer>().ImplementedBy<NullHappyMachineDiscoverer>(),
                Component.For<IHappyMachineUploader>().ImplementedBy<NullHappyMachineUploader>(),
                Component.For<IHappyMachineManager>().ImplementedBy<HappyMachineManager>(),
                Component.For<IBrotherMachineManager>().ImplementedBy<BrotherMachineManager>(),
                Component.For<IDeviceListenerEventManager>().ImplementedBy<DeviceListenerEventManager>(),
                Component.For<IESRequestHandler>().ImplementedBy<ESRequestHandler>(),
                Component.For<IDeviceDesignTransferer>().ImplementedBy<DeviceDesignTransferer>(),
                Component.For<IDevicePullRequestHandler>().ImplementedBy<DevicePullRequestHandler>()
            );
        }

        public async Task InitializeAsync()
        {
            await deviceStandIn.StartAsync();
            // Trusts the hub's SSH public key, so it can only be built once the container exists
            // and must be running before any design is transferred.
            sftp = new SftpServer(container.Resolve<IKeyStorage>().SSHPublicKey);
            // These two are resolved only for their effect on the container; the returned
            // instances are dropped, and the barcode and pull tests depend on them existing before
            // the servers take requests.
            container.Resolve<IDeviceDesignTransferer>();
            container.Resolve<IDevicePullRequestHandler>();
            // Both servers are looked up by component name, and the ports are polled afterwards so
            // the first request finds a socket that accepts.
            container.Resolve<IHTTPServer>("HTTPSServer").Run();
            container.Resolve<IHTTPServer>("HTTPServer").Run();
            await WaitUntilListening(settings.SecureServerPort);
            await WaitUntilListening(settings.ServerPort);

            // Pins the hub's own HTTPS certificate by thumbprint in place of chain validation:
            // that certificate passes and any other fails.
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificate.Thumbprint == container.Resolve<IKeyStorage>().HubHTTPSCertificate.Thumbprint
            };
            designSoftware = new HttpClient(handler) { BaseAddress = new Uri($"https://127.0.0.1:{settings.SecureServerPort}/") };
            // The connections test overrides this header on a single request to check that wrong
            // credentials are refused.
            designSoftware.DefaultRequestHeaders.Authorization = Credentials(native.ClientUserName);
        }

        public async Task DisposeAsync()
        {
            designSoftware?.Dispose();
            container.Dispose();
            await deviceStandIn.DisposeAsync();
            sftp?.Dispose();
            databaseContext.Dispose();
            // Pooled SQLite connections can keep the file open; clearing the pools lets
            // File.Delete remove it.
            SQLiteConnection.ClearAllPools();
            File.Delete(databasePath);
        }

        [Fact]
        public async Task ConnectionsListTheDevicesAndMachinesForValidCredentialsOnly()
        {
            var connections = XElement.Parse(await designSoftware.GetStringAsync("v4/connections"));

            Assert.Equal("Front hub", connections.Element("ECDevices").Element("ECDevice").Element("Name").Value);
            Assert.Equal(".DST", connections.Element("ECDevices").Element("ECDevice").Element("OutputFileTypeExtension").Value);
            Assert.Equal("AA:BB:CC:DD:EE:FF", connections.Element("BrotherMachines").Element("Machine").Element("ID").Value);
            Assert.Equal("Back room", connections.Element("HappyMachines").Element("Machine").Element("Name").Value);

            var request = new HttpRequestMessage(HttpMethod.Get, "v4/connections");
            // A random 16-byte user name with the correct password must get 403 Forbidden.
            request.Headers.Authorization = Credentials(Guid.NewGuid().ToByteArray());
            Assert.Equal(HttpStatusCode.Forbidden, (await designSoftware.SendAsync(request)).StatusCode);
        }

        [Fact]
        public async Task LegacyConnectionsListADeviceThatHasANetworkConnection()
        {
            // The unversioned endpoint puts the ECDevice elements at the root and gives the device
            // name under Tag.
            var devices = XElement.Parse(await designSoftware.GetStringAsync("connections"));

            Assert.Equal("Front hub", devices.Element("ECDevice").Element("Tag").Value);
        }

        [Fact]
        public async Task QueuePushQueuesTheDesignAndRefusesADuplicateName()
        {
            // The contents go in the "file" part named rose.EMB, and dateModified is read as a UTC
            // DateTime on the queued design.
            var response = await designSoftware.PostAsync("v4/queuePush", Form("rose.EMB", new byte[] { 1, 2, 3 }, ("dateModified", "2026-03-04T05:06:07Z")));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var design = queue.Designs.Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, design.Contents);
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), design.DateModified);
            // The same name again, even with other contents, gets 409 Conflict while the first
            // design is still queued.
            response = await designSoftware.PostAsync("v4/queuePush", Form("rose.EMB", new byte[] { 4 }));
            Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
        }

        [Fact]
        public async Task DevicePushConvertsTheDesignOntoTheDeviceStorage()
        {
            // The push targets D1 and asks for PES output with rotation; the response is 202
            // Accepted with the task ID as its body.
            var response = await designSoftware.PostAsync("v4/devicePush", Form("rose.EMB", new byte[] { 7, 8, 9 }, ("pushDestination", "D1"), ("rotateDesign", "true"), ("fileFormat", "PES")));

            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            var task = await WaitForTask(await response.Content.ReadAsStringAsync());
            Assert.Equal(((int)TaskState.Succeeded).ToString(), task.Element("TaskState").Value);
            // The file lands under the device's OutputFolder with its extension changed to .PES
            // and its bytes unchanged.
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(sftp.PathOf("EMB/embf/rose.PES")));
            Assert.Equal(".PES", device.OutputFileType.Extension);
            Assert.True(device.RotateDesign);
            Assert.Contains(deviceStandIn.Requests, request => request.Method == "PUT" && request.Endpoint == "unmount");

            // A design larger than the device's free storage is refused.
            device.MemorySize = 4;
            response = await designSoftware.PostAsync("v4/devicePush", Form("tulip.EMB", new byte[] { 1, 2 }, ("pushDestination", "D1")));
            task = await WaitForTask(await response.Content.ReadAsStringAsync());
            // Ends in StorageFull. tulip.PES is then checked because the first push left the
            // device's output type at .PES, and this push sends no fileFormat.
            Assert.Equal(((int)TaskState.StorageFull).ToString(), task.Element("TaskState").Value);
            Assert.False(File.Exists(sftp.PathOf("EMB/embf/tulip.PES")));

            // Without pushDestination the request is refused at once with 422, and no task is
            // created.
            response = await designSoftware.PostAsync("v4/devicePush", Form("rose.EMB", new byte[] { 1 }));
            Assert.Equal((HttpStatusCode)422, response.StatusCode);
        }

        [Fact]
        public async Task DeviceReadListsTheFilesAndDevicePullReturnsThemInGroups()
        {
            // The files go straight into the SFTP storage: an .EXP with a companion .inf under the
            // output folder, and a .DST at the root with a fixed write time.
            Directory.CreateDirectory(sftp.PathOf("EMB/embf"));
            File.WriteAllBytes(sftp.PathOf("EMB/embf/rose.EXP"), new byte[] { 1, 2 });
            File.WriteAllBytes(sftp.PathOf("EMB/embf/rose.inf"), new byte[] { 3 });
            File.WriteAllBytes(sftp.PathOf("tulip.DST"), new byte[] { 4, 5, 6 });
            File.SetLastWriteTimeUtc(sftp.PathOf("tulip.DST"), new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));

            var response = await designSoftware.PostAsync("v4/deviceRead", Fields(("deviceID", "D1")));
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            var task = await WaitForTask(await response.Content.ReadAsStringAsync());
            Assert.Equal(((int)TaskState.Succeeded).ToString(), task.Element("TaskState").Value);
            var files = task.Element("DeviceFiles").Elements("File").ToDictionary(file => file.Element("Name").Value);
            // The .inf does not appear in the listing, and names are absolute paths from the
            // storage root.
            Assert.Equal(new[] { "/EMB/embf/rose.EXP", "/tulip.DST" }, files.Keys.OrderBy(name => name));
            // The date digits have no separators, the time keeps its colons, and the value ends in
            // Z.
            Assert.Equal("20260102T03:04:05Z", files["/tulip.DST"].Element("DateModified").Value);
            Assert.Equal("3", files["/tulip.DST"].Element("SizeInBytes").Value);

            // Several paths travel in one fileNames field, separated by CRLF.
            response = await designSoftware.PostAsync("v4/devicePull", Fields(("deviceID", "D1"), ("fileNames", "/EMB/embf/rose.EXP\r\n/tulip.DST")));
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            var taskID = await response.Content.ReadAsStringAsync();
            // Groups are handed out as they arrive; once all are out and the pull has ended, the
            // task is no longer tracked.
            var groups = new XElement("FileGroups");
            // Keeps the last state seen before the task stops being tracked, because from then on
            // the query reports Unknown.
            string state = null;
            // At most 200 polls 50 ms apart, about 10 seconds in all.
            for (int attempt = 0; attempt < 200; attempt++)
            {
                task = await QueryTask(taskID);
                if (task.Element("TaskState").Value == "Unknown")
                {
                    break;
                }
                // Every poll's groups go into one element, so the asserts below find each file
                // whichever poll delivered it.
                groups.Add(task.Element("FileGroups").Elements());
                state = task.Element("TaskState").Value;
                await Task.Delay(50);
            }
            Assert.Equal("Unknown", task.Element("TaskState").Value);
            Assert.Equal(((int)TaskState.Succeeded).ToString(), state);
            // The group for rose.EXP carries its bytes in Base64 and lists rose.inf as a child
            // file.
            var rose = groups.Elements().Single(group => group.Element("Name").Value == "rose.EXP");
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2 }), rose.Element("Content").Value);
            Assert.Equal("rose.inf", rose.Element("ChildFiles").Element("Child").Element("Name").Value);
            Assert.Equal(Convert.ToBase64String(new byte[] { 4, 5, 6 }), groups.Elements().Single(group => group.Element("Name").Value == "tulip.DST").Element("Content").Value);

            // Without fileNames the pull is refused with 422.
            response = await designSoftware.PostAsync("v4/devicePull", Fields(("deviceID", "D1")));
            Assert.Equal((HttpStatusCode)422, response.StatusCode);
        }

        [Fact]
        public async Task ABarcodeReadByTheDeviceUploadsTheQueuedDesignToIt()
        {
            // With AutoDeletionOnPull on, the file already on the storage, old.DST, is expected to
            // be gone after the barcode upload.
            device.AutoDeletionOnPull = true;
            File.WriteAllBytes(sftp.PathOf("old.DST"), new byte[] { 1 });
            queue.AddDesign(new DesignFileItem("rose.EMB", new byte[] { 5, 6 }, DateTime.UtcNow));

            var response = await deviceStandIn.PostEventAsync(settings.ServerPort, "barcode_read", "rose");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var uploaded = sftp.PathOf("EMB/embf/rose.DST");
            // The upload finishes after the event response, so the file is polled for, up to 100
            // times 100 ms apart.
            for (int attempt = 0; attempt < 100 && !File.Exists(uploaded); attempt++)
            {
                await Task.Delay(100);
            }
            // The upload is named .DST, the device's output type from the constructor.
            Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes(uploaded));
            Assert.False(File.Exists(sftp.PathOf("old.DST")));
        }

        private AuthenticationHeaderValue Credentials(byte[] userName)
        {
            var pair = Convert.ToBase64String(userName) + ":" + Convert.ToBase64String(native.ClientPassword);
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(pair)));
        }

        private static MultipartFormDataContent Fields(params (string Name, string Value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in fields)
            {
                form.Add(new StringContent(value), name);
            }
            return form;
        }

        private static MultipartFormDataContent Form(string fileName, byte[] contents, params (string Name, string Value)[] fields)
        {
            var form = Fields(fields);
            var file = new ByteArrayContent(contents);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The part is named "file" and carries the file name the hub stores the design under.
            form.Add(file, "file", fileName);
            return form;
        }

        private async Task<XElement> QueryTask(string taskID) => XElement.Parse(await designSoftware.GetStringAsync("v4/task?taskGUID=" + taskID));

        /// <summary>Queries the task until it is no longer preparing, uploading or downloading.</summary>
        private async Task<XElement> WaitForTask(string taskID)
        {
            // Returns at the first state outside PreparingTask, Uploading and Downloading, or on
            // attempt 200 whatever the state, so a stuck task fails on the caller's asserts
            // instead of hanging.
            for (int attempt = 0; ; attempt++)
            {
                var task = await QueryTask(taskID);
                var state = (TaskState)int.Parse(task.Element("TaskState").Value);
                if ((state != TaskState.PreparingTask && state != TaskState.Uploading && state != TaskState.Downloading) || attempt == 200)
                {
                    return task;
                }
                await Task.Delay(100);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose an unused port; the listener is stopped again so the hub
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static async Task WaitUntilListening(int port)
        {
            // Up to 100 connection attempts 50 ms apart; after that it returns anyway and leaves
            // the failure to the first request.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using var client = new TcpClient();
                    await client.ConnectAsync(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException)
                {
                    await Task.Delay(50);
                }
            }
        }

        /// <summary>Stands for the Brother discoverer, whose SNMP scan finds no machine here.</summary>
        private class NoBrotherMachineOnline : IBrotherMachineDiscoverer
        {
            /// <summary>
            /// Stays empty for the life of the double, so no discovered machine ever appears.
            /// </summary>
            public ReadOnlyObservableCollection<DiscoveredBrotherMachine> OnlineMachines { get; } =
                new ReadOnlyObservableCollection<DiscoveredBrotherMachine>(new ObservableCollection<DiscoveredBrotherMachine>());

            public void StartBackgroundDiscovery()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
