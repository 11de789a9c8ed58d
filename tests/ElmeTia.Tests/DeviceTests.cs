/*
 * Runs the hub device classes through a Windsor container registered like the installer. They talk
 * to a DeviceStandIn HTTP/HTTPS server on loopback and a NativeEngineStandIn that holds that
 * device's certificate. Commands come from DeviceCommandFactory, and tests check both the results
 * and the requests the server recorded. Info goes over plain HTTP, configuration over pinned
 * HTTPS, and only server errors are retried. Other tests cover LEDManager's error and revert
 * states, firmware update completion, heartbeat availability and timeout, and SSDP search and
 * filtering. Also covered are the licence checker with no server and a serial exchange over socat
 * pseudo-terminals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using Newtonsoft.Json;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The hub device side as the installer joins it: commands made by DeviceCommandFactory through
    /// the typed factory, LEDs, the heartbeat monitor, the SSDP search, the licence checker and the
    /// serial transport, against the device and native-engine stand-ins on loopback.
    /// </summary>
    [Collection("Device")]
    public class DeviceTests : IAsyncLifetime
    {
        /// <summary>
        /// The ID the server answers with and the engine holds a certificate for; every
        /// LinkedDevice uses it.
        /// </summary>
        private const string DeviceID = "HUB0001";

        /// <summary>
        /// A 500 ms heartbeat timeout keeps the loss test short; this object is the container's
        /// IApplicationSettingsProvider.
        /// </summary>
        private readonly TestSettings settings = new TestSettings { HeartbeatTimeout = 500 };
        private readonly NativeEngineStandIn engine = new NativeEngineStandIn();
        /// <summary>
        /// Assigned in the constructor because it needs the basic-auth user name from
        /// IxsaraDeviceProdDiff, the same class the container uses for IDeviceProdDiff.
        /// </summary>
        private readonly DeviceStandIn standIn;
        private readonly WindsorContainer container = new WindsorContainer();

        /// <summary>
        /// The OS adapters, reduced to loopback, so SSDP stays on this machine.
        /// </summary>
        private class LoopbackAdapters : INetworkAdapterManager
        {
            public event AdaptersChangedEventHandler AdaptersChanged { add { } remove { } }

            /// <summary>
            /// Every lookup answers with the loopback address only, whatever device or client is
            /// asked about.
            /// </summary>
            public List<string> GetAdapterIPs() => new List<string> { "127.0.0.1" };
            public List<string> GetBroadcastAdapterIPs() => new List<string> { "127.0.0.1" };
            public List<NetworkInterface> GetNetworkInterfaces() => new List<NetworkInterface>();
            public string GetBestAdapterIPForDevice(DeviceModel device, string wifiSSID = null) => "127.0.0.1";
            public string GetBestAdapterIPForClient(string clientIP) => "127.0.0.1";

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// The installer's registrations for the device classes (the command scan limited to the
        /// command classes), with test settings, loopback adapters and the engine stand-in.
        /// </summary>
        public DeviceTests()
        {
            // The server gets the user name the registered IDeviceProdDiff reports and its own
            // password, which LinkedDevice passes on.
            standIn = new DeviceStandIn(DeviceID, new IxsaraDeviceProdDiff().DeviceBasicAuthUsername, "device-secret");
            // The engine is given the server's certificate; LinkedDevice later takes its pinned
            // certificate from KeyStorage, and the search test expects the found device to carry
            // this certificate's thumbprint.
            engine.AddDeviceCertificate(DeviceID, standIn.Certificate);

            container.RegisterTypedFactories();
            // Components registered without a lifestyle are Windsor singletons, so the command
            // factory, LED manager and heartbeat monitor are shared within one test. The listed
            // command classes are registered under their own types as transient, and each is
            // wrapped by AutoReleaseDeviceCommandInterceptor.
            container.Register(
                Component.For<IApplicationSettingsProvider>().Instance(settings),
                Component.For<INativeInteropInterface>().Instance(engine),
                Component.For<INetworkAdapterManager>().Instance(new LoopbackAdapters()),
                Component.For<IDeviceProdDiff>().ImplementedBy<IxsaraDeviceProdDiff>(),
                Component.For<IDatabase>().ImplementedBy<NullDatabase>(),
                Component.For<IRelayCommandManager>().ImplementedBy<RelayCommandManager>(),
                Component.For<IDeviceCommandFactory>().ImplementedBy<DeviceCommandFactory>(),
                Component.For<IConnectionFactory>().ImplementedBy<ConnectionFactory>(),
                Component.For<INetworkDeviceFinder>().ImplementedBy<NetworkDeviceFinder>(),
                Component.For<IDeviceHeartbeatMonitor>().ImplementedBy<DeviceHeartbeatMonitor>(),
                Component.For<ILEDManager>().ImplementedBy<LEDManager>(),
                Component.For<IKeyStorage>().ImplementedBy<KeyStorage>(),
                Component.For<ILicenseChecker>().ImplementedBy<LicenseChecker>(),
                Component.For<AutoReleaseDeviceCommandInterceptor>().LifestyleTransient(),
                Component.For<DeviceHttpClient>().LifestyleTransient(),
                Component.For<DeviceHttpsClient>().LifestyleTransient(),
                Component.For<DeviceCacheTimer>().LifestyleTransient(),
                Classes.From(typeof(DeviceHTTPGetCommand), typeof(DeviceHTTPSGetCommand), typeof(DeviceHTTPSPutCommand),
                        typeof(DeviceHTTPSPostCommand), typeof(DeviceHTTPSDeleteCommand), typeof(DeviceSerialGetCommand),
                        typeof(DeviceSerialEncryptedGetCommand), typeof(DeviceSerialEncryptedPutCommand),
                        typeof(DeviceSerialEncryptedPostCommand), typeof(DeviceSerialEncryptedDeleteCommand),
                        typeof(DeviceSerialGetSessionKeyCommand))
                    .BasedOn<IDeviceCommand>().WithService.Self().LifestyleTransient()
                    .Configure(c => c.Interceptors<AutoReleaseDeviceCommandInterceptor>())
            );
        }

        /// <summary>
        /// xUnit awaits this before each test, so the server is listening before any command runs.
        /// </summary>
        public Task InitializeAsync() => standIn.StartAsync();

        public async Task DisposeAsync()
        {
            container.Dispose();
            await standIn.DisposeAsync();
        }

        /// <summary>
        /// Resolving each time still returns the same singleton factory.
        /// </summary>
        private IDeviceCommandFactory Commands => container.Resolve<IDeviceCommandFactory>();

        /// <summary>
        /// A legal device, reached at the stand-in's address with its password and the certificate
        /// KeyStorage pins (or another one).
        /// </summary>
        private DeviceModel LinkedDevice(X509Certificate2 certificate = null)
        {
            // The same password goes on the device and on its connection; the certificate argument
            // lets a test pin a different certificate.
            var device = new DeviceModel(DeviceID) { IsLegal = true, BasicAuthPassword = standIn.Password };
            device.NetworkConnection = new DeviceNetworkConnection("127.0.0.1", standIn.Password,
                certificate ?? container.Resolve<IKeyStorage>().GetDeviceHTTPSCertificate(DeviceID));
            return device;
        }

        /// <summary>
        /// Checks the condition before each 50 ms wait, so a condition already true returns at
        /// once; fails the test once 10 seconds pass without it holding.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            var waited = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(10), "Timed out waiting");
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task InfoIsReadOverHttp()
        {
            // MakeGetInfo takes the connection rather than the device and is awaited; the one
            // request the server saw was not secure, so info goes over plain HTTP.
            var info = (await Commands.MakeGetInfo(LinkedDevice().NetworkConnection).ExecuteAsync<GetInfoData>()).Body;

            Assert.Equal(DeviceID, info.deviceId);
            Assert.Equal("1.2.3", info.fwVersion);
            Assert.False(Assert.Single(standIn.Requests).Secure);
        }

        [Fact]
        public void ConfigurationIsWrittenAndReadOverHttpsWithThePinnedCertificateOnly()
        {
            var device = LinkedDevice();
            // Only two behaviour flags are sent; checkDiskOnPower reads back null, so fields left
            // out of the update stay unset.
            Commands.MakeUpdateBehaviour(device, new BehaviourConfigData { clearStorageOnPower = true, hddCompatibilityMode = false }).Execute();
            var behaviour = Commands.MakeGetBehaviour(device).Execute<WrappedBehaviourConfigData>().Body.behaviour;

            Assert.True(behaviour.clearStorageOnPower);
            Assert.False(behaviour.hddCompatibilityMode);
            Assert.Null(behaviour.checkDiskOnPower);
            Assert.All(standIn.Requests, request => Assert.True(request.Secure));

            // A connection pinning another certificate is refused before a request is made.
            var impostor = LinkedDevice(Certificates.CreateSelfSigned("device"));
            // A newly created self-signed certificate is pinned instead; the request count stays
            // at two, so the TLS check fails before any request is served.
            Assert.Throws<HttpException>(() => Commands.MakeGetBehaviour(impostor).Execute());
            Assert.Equal(2, standIn.Requests.Count);
        }

        [Fact]
        public void ClientErrorsAreNotRetriedAndServerErrorsAre()
        {
            var device = LinkedDevice();
            // A 404 fails at once: the server saw exactly one request.
            standIn.Fail("configuration/storage", 404);
            var notFound = Assert.Throws<HttpException>(() => Commands.MakeGetStorage(device).Execute());
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.Single(standIn.Requests);

            standIn.Set("configuration/storage", new { storage = new { size = 8 } });
            // Three requests in all: the earlier 404, then two for this call, so the 500 was
            // retried and the retry read size 8.
            standIn.Fail("configuration/storage", 500);
            Assert.Equal(8, Commands.MakeGetStorage(device).Execute<WrappedStorageConfigData>().Body.storage.size);
            Assert.Equal(3, standIn.Requests.Count);

            // A device that refuses the connection times the request out.
            device.NetworkConnection = new DeviceNetworkConnection("127.0.0.2", standIn.Password, device.NetworkConnection.HTTPSCertificate);
            Assert.Equal(HttpStatusCode.RequestTimeout, Assert.Throws<HttpException>(() => Commands.MakeGetStorage(device).Execute()).StatusCode);
        }

        [Fact]
        public async Task LEDsShowStatusAndErrorsAndReturnToThePreviousConfiguration()
        {
            var leds = container.Resolve<ILEDManager>();
            var device = LinkedDevice();
            // Reads the status LED from the server as compact JSON so it compares exactly with the
            // strings below.
            string Status() => standIn.Get("leds")["status"].ToString(Formatting.None);
            const string green = "{\"mode\":\"on\",\"red\":0,\"green\":100,\"blue\":0}";
            const string yellowFlash = "{\"mode\":\"flash\",\"onTime\":500,\"offTime\":500,\"red\":100,\"green\":100,\"blue\":0}";

            // Green on with zero on and off times; a flash with no times given uses 500 ms on and
            // 500 ms off, as the yellow string shows.
            Assert.True(leds.SetStatusLED(device, LEDMode.on, LEDColors.Green, 0, 0));
            Assert.Equal(green, Status());
            Assert.True(leds.SetStatusLED(device, LEDMode.flash, LEDColors.Yellow));
            Assert.Equal(yellowFlash, Status());

            // The error shows at once, then reverts by itself to the configuration it interrupted.
            Assert.True(leds.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red));
            Assert.Equal("{\"mode\":\"flash\",\"onTime\":500,\"offTime\":500,\"red\":100,\"green\":0,\"blue\":0}", Status());
            // The revert happens later on its own, so the test polls until the yellow flash is
            // back.
            await WaitUntil(() => Status() == yellowFlash);

            // The error does not count as a configuration: one step back from yellow flash gives
            // green, after which nothing earlier is left.
            Assert.True(leds.ApplyPreviousConfig(device));
            Assert.Equal(green, Status());
            Assert.False(leds.CanApplyPreviousConfig(device));
        }

        [Fact]
        public void FirmwareUpdateCompletesWhenTheDeviceReturnsWithAnotherVersion()
        {
            var updateTaskHandler = new DeviceUpdateTaskHandler();
            var completed = new List<string>();
            updateTaskHandler.UpdateComplete += (sender, e) => completed.Add(e.UpdatedDeviceUUID);
            var compatibility = new DeviceVersionCompatibility(updateTaskHandler, Commands);
            var device = LinkedDevice();
            device.IsUpdating = true;

            // Equal old and new versions mean the update is still running, so the result is false
            // and no event fires; a different version ends it, clears IsUpdating and raises
            // UpdateComplete once with the device ID.
            Assert.False(compatibility.HandleFirmwareUpdateStatus(device, "1.2.3", "1.2.3"));
            Assert.True(compatibility.HandleFirmwareUpdateStatus(device, "1.2.3", "1.3.0"));

            Assert.False(device.IsUpdating);
            Assert.Equal(DeviceID, Assert.Single(completed));
        }

        [Fact]
        public async Task HeartbeatMonitorReportsADeviceOnItsFirstEventAndLostAfterTheTimeout()
        {
            var monitor = container.Resolve<IDeviceHeartbeatMonitor>();
            var available = new ConcurrentQueue<DeviceDiscoveredEventArgs>();
            var lost = new ConcurrentQueue<string>();
            monitor.DeviceAvailableCallback = e => available.Enqueue(e);
            monitor.DeviceUnavailableCallback = e => lost.Enqueue(e.DeviceID);
            // The heartbeat event as the device sends it, carrying the address the monitor reports
            // the device at.
            var heartbeat = new DeviceEventData { id = 1, deviceId = DeviceID, type = "heartbeat", DeviceIPAddress = "127.0.0.1" };

            var sinceLastBeat = Stopwatch.StartNew();
            // Two beats give only one available report; a beat for a device already known is not
            // reported again.
            monitor.HandleDeviceHeartbeat(this, heartbeat);
            monitor.HandleDeviceHeartbeat(this, heartbeat);
            Assert.Equal("127.0.0.1", Assert.Single(available).IPAddress);
            // The loss comes no sooner than HeartbeatTimeout, 500 ms, after the stopwatch started
            // just before the beats.
            await WaitUntil(() => lost.Count == 1);
            Assert.True(sinceLastBeat.ElapsedMilliseconds >= settings.HeartbeatTimeout);
            Assert.Equal(DeviceID, Assert.Single(lost));

            // A device whose connection failed is dropped with its timer, which then reports nothing.
            monitor.HandleDeviceHeartbeat(this, heartbeat);
            // After the loss, a new beat reports the device again, making two available reports.
            Assert.Equal(2, available.Count);
            monitor.HandleDeviceConnectionFailed(DeviceID);
            // Waiting twice the timeout, 1000 ms, still shows only the earlier loss.
            await Task.Delay(settings.HeartbeatTimeout * 2);
            Assert.Single(lost);
        }

        [Fact]
        public async Task NetworkSearchFindsDevicesAndKeepsOnlyLegalOnesTheDatabaseKnows()
        {
            var deviceType = new IxsaraDeviceProdDiff().SSDPDeviceType;
            // Two SSDP responders using the device type the registered IDeviceProdDiff searches
            // for; await using stops them when the test ends.
            await using var responder = new DeviceSsdpResponder(DeviceID, deviceType);
            await using var otherResponder = new DeviceSsdpResponder("HUB0002", deviceType);
            await responder.StartAsync();
            await otherResponder.StartAsync();
            var finder = container.Resolve<INetworkDeviceFinder>();

            // The search over the loopback adapter finds both responders.
            var found = await finder.FindDevicesAsync();
            Assert.Equal(2, found.Count());

            // The devices the database lists: this one legal, the other one not.
            var linked = new DeviceModel(DeviceID) { IsLegal = true, BasicAuthPassword = standIn.Password };
            var notLegal = new DeviceModel("HUB0002") { BasicAuthPassword = "other-secret" };
            // Each found device is matched against the given list. The legal one has its
            // NetworkConnection set to the found address with the server's certificate and comes
            // back as the same instance. The other is dropped and left without a connection.
            var kept = await finder.FilterCompatibleNetworkDevices(found, new[] { linked, notLegal });

            Assert.Same(linked, Assert.Single(kept));
            Assert.Equal("127.0.0.1", linked.NetworkConnection.IPAddress);
            Assert.Equal(standIn.Certificate.Thumbprint, linked.NetworkConnection.HTTPSCertificate.Thumbprint);
            Assert.Null(notLegal.NetworkConnection);
        }

        [Fact]
        public async Task LicenceCheckerReportsNoLicenceServerConnection()
        {
            var checker = container.Resolve<ILicenseChecker>();
            var reported = new TaskCompletionSource<bool>();
            checker.LicenseServerConnectionChanged += (sender, e) => reported.TrySetResult(e.ConnectionExists);

            // RunAsync is started and not awaited; the test waits at most 10 seconds for the first
            // connection-changed event, which reports no connection, and WaitAsync throws if none
            // arrives.
            _ = checker.RunAsync();

            Assert.False(await reported.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(checker.LicenseServerConnectionExists);
            // The engine refuses the device licence; a session-key request stops on this error.
            Assert.Throws<LicensingException>(() => checker.InitDeviceLicense(DeviceID));
        }

        /// <summary>
        /// socat joins two pseudo-terminals: the hub opens one as its serial port, and the test
        /// answers on the other as the device does.
        /// </summary>
        [Fact]
        public async Task SerialConnectionReadsInfoOverAPseudoTerminal()
        {
            // A fresh temporary folder holds the two links socat creates.
            var folder = Directory.CreateTempSubdirectory().FullName;
            string hubPort = Path.Combine(folder, "hub"), devicePort = Path.Combine(folder, "device");
            // Raw, no-echo terminals pass the bytes through unchanged; the links appear some time
            // after socat starts, hence the wait below.
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link={hubPort} pty,raw,echo=0,link={devicePort}");
            try
            {
                await WaitUntil(() => File.Exists(hubPort) && File.Exists(devicePort));
                // A one-byte buffer size turns off the stream's buffering, so writes go straight
                // to the terminal and each read fetches a single byte.
                using var device = new FileStream(devicePort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

                var connection = container.Resolve<IConnectionFactory>().CreateSerialConnection(hubPort);
                // The connection starts its info exchange and waits for the reply while the test
                // answers as the device.
                var info = connection.InitializeAsync(Commands, settings.SerialInitAttempts);

                var request = new StringBuilder();
                // ReadByte blocks, so each read runs on a pool thread; the request is collected up
                // to, but not including, its newline.
                for (int b; (b = await Task.Run(() => device.ReadByte())) != '\n';)
                {
                    request.Append((char)b);
                }
                // The reply wraps the server's info in result and body and ends with a newline,
                // like the request.
                byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { result = 200, body = standIn.Get("info") }) + "\n");
                // The reply arrives in two parts, as a serial link may deliver it.
                device.Write(reply, 0, 10);
                device.Flush();
                // The pause lets the first 10 bytes arrive on their own, so the connection must
                // join the two parts.
                await Task.Delay(300);
                device.Write(reply, 10, reply.Length - 10);
                device.Flush();

                Assert.Equal(DeviceID, (await info).deviceId);
                // The request is one line of JSON naming the command, the operation and an empty
                // body.
                Assert.Equal("{\"command\":\"info\",\"operation\":\"GET\",\"body\":{}}", request.ToString());
            }
            finally
            {
                // Killed in finally so socat does not outlive a failing test; then the folder and
                // its links are removed.
                socat.Kill();
                Directory.Delete(folder, true);
            }
        }
    }
}
