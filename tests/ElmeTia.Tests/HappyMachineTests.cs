using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.Happy;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Security;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using ElmeTia.Utilities;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// Happy machines as the installer joins them: the listener's accept loop, client factory,
    /// discoverer, manager and uploader in a container, a machine stand-in dialling in on loopback, the store
    /// on a file. The push runs HappyMachineUploadTask as the request handler creates it.
    /// </summary>
    [Collection("Happy")]
    public class HappyMachineTests : IDisposable
    {
        /// <summary>
        /// Shared by the resolver, the saved machine and every lookup, so any loopback connection
        /// maps to the one machine entry.
        /// </summary>
        private const string MAC = "02:00:5E:10:00:01";

        /// <summary>The ARP lookup works on Windows only; this resolver gives every host one MAC.</summary>
        private class OneMACResolver : IMACAddressResolver
        {
            public string GetMacAddressIPv4(IPAddress ipAddress) => MAC;
        }

        /// <summary>
        /// HappyMachineListener.StartListening cannot run here: it calls Utilities.MessageBox, whose
        /// WPF return type does not load on Linux. This double does what StartListening does
        /// (start the TCP listener, run the accept loop on the thread pool) and runs the real
        /// listener's accept loop.
        /// </summary>
        public class ListenerWithoutMessageBox : IHappyMachineListener
        {
            /// <summary>
            /// Reaches the listener's private instance field and method by name.
            /// </summary>
            private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            /// <summary>
            /// The real listener resolved from the container; only its accept loop and event are
            /// used.
            /// </summary>
            private readonly HappyMachineListener listener;

            public ListenerWithoutMessageBox(HappyMachineListener listener)
            {
                this.listener = listener;
            }

            /// <summary>
            /// Subscribers attach straight to the real listener, whose accept loop raises the
            /// event.
            /// </summary>
            public event EventHandler<IHappyMachineClient> ConnectionInitiated
            {
                add => listener.ConnectionInitiated += value;
                remove => listener.ConnectionInitiated -= value;
            }

            public void StartListening(CancellationToken token) => StartAcceptLoop(listener, token);

            /// <summary>StartListening's body without its message box, for either Happy listener.</summary>
            public static void StartAcceptLoop(object happyListener, CancellationToken token)
            {
                ((TcpListener)happyListener.GetType().GetField("listener", Private).GetValue(happyListener)).Start();
                // The TcpListener held in the private field named listener is started before
                // Listen runs, so a connection made as soon as this returns is queued by the
                // socket rather than refused.
                var listen = happyListener.GetType().GetMethod("Listen", Private);
                // Returns without waiting; the loop runs on the thread pool with the given token.
                Task.Run(() => listen.Invoke(happyListener, new object[] { token }));
            }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own database file.
        /// </summary>
        private readonly string databasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly TestSettings settings = new TestSettings();
        private readonly NativeEngineStandIn engine = new NativeEngineStandIn();
        private readonly WindsorContainer container = new WindsorContainer();
        private readonly List<HappyMachineStandIn> standIns = new List<HappyMachineStandIn>();

        public HappyMachineTests()
        {
            // CommonComponentInstaller's registrations for these classes (the listener wrapped, above).
            container.RegisterTypedFactories();
            // AsFactory needs the typed factory facility added on the line above. The concrete
            // HappyMachineListener is registered so it can be injected into the wrapper. Clients
            // are transient, so each connection gets its own.
            container.Register(
                Component.For<IApplicationSettingsProvider>().Instance(settings),
                Component.For<INativeInteropInterface>().Instance(engine),
                Component.For<IMACAddressResolver>().Instance(new OneMACResolver()),
                Component.For<IHappyMachineManager>().ImplementedBy<HappyMachineManager>(),
                Component.For<IHappyMachineDiscoverer>().ImplementedBy<HappyMachineDiscoverer>(),
                Component.For<IHappyMachineUploader>().ImplementedBy<HappyMachineUploader>(),
                Component.For<IHappyMachineListener>().ImplementedBy<ListenerWithoutMessageBox>(),
                Component.For<HappyMachineListener>(),
                Component.For<IHappyMachineClient>().ImplementedBy<HappyMachineClient>().LifestyleTransient(),
                Component.For<IHappyMachineClientFactory>().AsFactory(),
                Component.For<IMachineLockRegistry>().ImplementedBy<MachineLockRegistry>(),
                Component.For<IDesignConverter>().ImplementedBy<DesignConverter>(),
                Component.For<IDatabase>().ImplementedBy<Database>(),
                Component.For<IDatabaseSecurity>().ImplementedBy<NullDatabaseSecurity>(),
                Component.For<IDatabaseContext>().ImplementedBy<DatabaseContext>().DependsOn(Dependency.OnValue("filePath", databasePath)));
        }

        public void Dispose()
        {
            container.Dispose();
            standIns.ForEach(standIn => standIn.Dispose());
            SQLiteConnection.ClearAllPools();
            File.Delete(databasePath);
        }

        /// <summary>
        /// Windsor's default lifestyle is singleton, so every call returns the same manager, and
        /// the first call is the one that starts the listener.
        /// </summary>
        private IHappyMachineManager Manager => container.Resolve<IHappyMachineManager>();

        private async Task<HappyMachineStandIn> ConnectAsync(string name)
        {
            var standIn = new HappyMachineStandIn { Name = name, ModelType = 12, NeedleCount = 15 };
            standIns.Add(standIn);
            await standIn.ConnectAsync(settings.HappyListeningPort);
            return standIn;
        }

        /// <summary>Registers the machine with the manager (which starts the listener), then lets it dial in.</summary>
        private async Task<HappyMachineStandIn> ConnectKnownMachineAsync()
        {
            // Saved as Disconnected with no IP address, so only the dial-in below can mark it
            // Connected.
            Manager.AddMachine(new HappyMachine("Saved name", MAC, MachineConnectionNetworkStatus.Disconnected, null, 15, 1, "HCD3", false,
                new OutputFileTypeData("Happy TAP", ".TAP")));
            var standIn = await ConnectAsync("Cutting room");
            // The connection is handled on the accept loop's thread, so the status is polled
            // rather than read once.
            WaitUntil(() => Manager.GetMachine(MAC).NetworkStatus == MachineConnectionNetworkStatus.Connected);
            return standIn;
        }

        private List<HappyMachine> ReadStored()
        {
            // A separate context on the same file reads what was written to the store, not the
            // manager's in-memory list.
            using var context = new DatabaseContext(databasePath, new NullDatabaseSecurity());
            return new Database(context).ReadHappyMachines();
        }

        private HappyMachineUploadTask Push(byte[] design, DesignConversionOptions options = null)
        {
            // Nothing is called after construction, so building the task is what starts the push;
            // the test only polls IsCompleted.
            var task = new HappyMachineUploadTask(new MemoryStream(design), "rose.wbu", MAC, options, Manager,
                container.Resolve<IHappyMachineUploader>(), container.Resolve<IDesignConverter>(), engine);
            WaitUntil(() => task.IsCompleted);
            return task;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // After 15 seconds the assert fails the test with "Timed out" instead of hanging.
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out");
                Thread.Sleep(50);
            }
        }

        private static byte[] Bytes(int count, int seed)
        {
            var bytes = new byte[count];
            // A fixed seed gives the same bytes on each run; separate seeds keep design and header
            // distinguishable.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>The bytes followed by zeros up to a whole number of 3072-byte payloads.</summary>
        private static byte[] Padded(byte[] bytes) => bytes.Concat(new byte[(3072 - bytes.Length % 3072) % 3072]).ToArray();

        [Fact]
        public async Task TheListenerAcceptsAMachineAndTheDiscovererListsIt()
        {
            _ = Manager; // starts the discovery
            var discoverer = container.Resolve<IHappyMachineDiscoverer>();
            await ConnectAsync("Cutting room");

            WaitUntil(() => discoverer.OnlineMachines.Count == 1);
            var found = discoverer.OnlineMachines.Single();
            Assert.Equal("Cutting room", found.Name);
            Assert.Equal("HCD3", found.MachineModel);
            Assert.Equal(15, found.NeedlesCount);
            Assert.Equal(MAC, found.MACAddress);
            Assert.Equal(IPAddress.Loopback, found.IPAddress);
            // The client for the MAC must hold the very instance the discoverer listed.
            Assert.Same(found, (await discoverer.GetClientAsync(MAC)).GetDiscoveredHappyMachine());
        }

        [Fact]
        public async Task APeerThatNeverAnswersDoesNotHoldUpTheOlderListener()
        {
            // The older listener is built directly. StartAcceptLoop still works on it because it
            // finds the field and the method by name.
            using var listener = new HappyMachineTCPListener(new OneMACResolver(), settings);
            var found = new TaskCompletionSource<DiscoveredHappyMachine>();
            listener.ConnectionInitiated += (sender, e) => found.TrySetResult(e.DiscoveredMachine);
            ListenerWithoutMessageBox.StartAcceptLoop(listener, CancellationToken.None);

            using var silentPeer = new TcpClient();
            await silentPeer.ConnectAsync(IPAddress.Loopback, settings.HappyListeningPort);
            await ConnectAsync("Cutting room");

            // TrySetResult keeps only the first machine found, and WaitAsync bounds the wait at 15
            // seconds.
            Assert.Equal("Cutting room", (await found.Task.WaitAsync(TimeSpan.FromSeconds(15))).Name);
        }

        [Fact]
        public async Task TheManagerStoresTheMachineFollowsItsConnectionsAndRemovesIt()
        {
            await ConnectKnownMachineAsync();
            var machine = Manager.GetMachine(MAC);
            Assert.Equal(IPAddress.Loopback, machine.IPAddress);
            Assert.Equal("Saved name", machine.Name);
            Assert.Equal("HCD3", ReadStored().Single().MachineModel);

            // The same MAC dialling in again replaces the online entry: the new name is taken and stored.
            await ConnectAsync("Embroidery 2");
            // The rename arrives through the accept loop, so the store is polled until it holds
            // the new name.
            WaitUntil(() => ReadStored().Single().Name == "Embroidery 2");
            Assert.Equal("Embroidery 2", Manager.GetMachine(MAC).Name);
            // Replacing the entry leaves one online machine, not two.
            Assert.Single(container.Resolve<IHappyMachineDiscoverer>().OnlineMachines);

            Manager.RemoveMachine(MAC);
            Assert.Empty(Manager.Machines);
            Assert.Empty(ReadStored());
            // A second removal of the same MAC throws.
            Assert.Throws<InvalidOperationException>(() => Manager.RemoveMachine(MAC));
        }

        [Fact]
        public async Task APushSendsTheDesignAndHeaderPairAndKeepsTheGivenOptions()
        {
            var standIn = await ConnectKnownMachineAsync();
            var design = Bytes(7000, 1);
            var header = Bytes(500, 2);
            engine.CompanionFiles[".HP1"] = header;

            // The true passed here is what RotateDesign later holds, both in memory and in the
            // store.
            var task = Push(design, new DesignConversionOptions(".TAP", true));

            Assert.Equal(TaskState.Succeeded, task.State);
            var upload = standIn.Uploads.Single();
            Assert.Equal(Padded(header), upload.Header);
            Assert.Equal(Padded(design), upload.Design);
            // 7000 bytes leave 856 over a whole 3072; Padded adds 2216 zeros for 9216, three
            // payloads numbered 1 to 3 of 3. The 500-byte header pads to 3072, one payload.
            Assert.Equal(new[] { (1, 3), (2, 3), (3, 3) }, upload.Packets);
            Assert.True(Manager.GetMachine(MAC).RotateDesign);
            Assert.True(ReadStored().Single().RotateDesign);
        }

        [Fact]
        public async Task ABusyMachineEndsThePushConnectionBusyBeforeAnyFrame()
        {
            var standIn = await ConnectKnownMachineAsync();
            // Set before the push, so the machine reports busy from the start.
            standIn.Busy = true;
            engine.CompanionFiles[".HP1"] = Bytes(500, 2);

            Assert.Equal(TaskState.ConnectionBusy, Push(Bytes(100, 1)).State);
            Assert.Empty(standIn.Uploads);
        }

        [Fact]
        public async Task AMachineBusyRightAfterTakingTheDesignEndsThePushSucceeded()
        {
            var standIn = await ConnectKnownMachineAsync();
            engine.CompanionFiles[".HP1"] = Bytes(500, 2);
            // Flips the machine to busy only once the first design payload has arrived.
            _ = Task.Run(() =>
            {
                WaitUntil(() => standIn.Uploads.Any(upload => upload.Payloads.Any()));
                standIn.Busy = true;
            });

            Assert.Equal(TaskState.Succeeded, Push(Bytes(100, 1)).State);
        }

        [Fact]
        public async Task ADesignWithoutItsHeaderEndsThePushServerError()
        {
            var standIn = await ConnectKnownMachineAsync();

            // No .HP1 companion was registered, so there is no header; the push ends ServerError
            // and sends nothing.
            Assert.Equal(TaskState.ServerError, Push(Bytes(100, 1)).State);
            Assert.Empty(standIn.Uploads);
        }

        [Fact]
        public async Task AMachineThatHungUpFailsThePushAndIsMarkedOffline()
        {
            var standIn = await ConnectKnownMachineAsync();
            standIn.Dispose();
            engine.CompanionFiles[".HP1"] = Bytes(500, 2);

            // Only failure is asserted; the exact failing state is left open.
            Assert.NotEqual(TaskState.Succeeded, Push(Bytes(100, 1)).State);
            WaitUntil(() => Manager.GetMachine(MAC).NetworkStatus == MachineConnectionNetworkStatus.Disconnected);
            Assert.Empty(container.Resolve<IHappyMachineDiscoverer>().OnlineMachines);
            // Going offline also clears the stored IP address.
            Assert.Null(Manager.GetMachine(MAC).IPAddress);
        }
    }
}
