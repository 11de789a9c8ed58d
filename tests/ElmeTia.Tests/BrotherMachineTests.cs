/*
 * Drives the Brother machine classes through a Windsor container wired like the installer. Network
 * adapters are limited to loopback addresses, and discovery passes run only when
 * ManualScheduler.Tick is called, not on a timer. Each test starts BrotherMachineStandIn listeners
 * on loopback addresses and resolves the discoverer or manager from Wire. It then checks the
 * in-memory results and, through Stored, what the SQLite file holds. Push builds an upload task
 * the way the request handler does and waits for it to end. Each test has its own temporary
 * database file and listeners, which DisposeAsync removes after the container.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Brother.SNMP;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceDiscovery;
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
    /// Brother machines as the installer joins them: SNMP discovery over loopback, the HTTPS client,
    /// the manager on a database file, and the design push task, against machine stand-ins.
    /// </summary>
    [Collection("Brother")]
    public class BrotherMachineTests : IAsyncLifetime
    {
        /// <summary>
        /// Upper-case MAC that discovered and stored machines are compared against; the discovery
        /// test starts its listener with the lower-case form, and discovery still reports this
        /// form.
        /// </summary>
        private const string Mac = "0A:1B:2C:3D:4E:5F";
        /// <summary>
        /// Eight bytes of design data; the storage test sets free memory to Design.Length - 1 = 7
        /// bytes so the design does not fit.
        /// </summary>
        private static readonly byte[] Design = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own temporary
        /// database file name.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// Every listener started for the test, kept so DisposeAsync can stop them; a test that
        /// stops one itself removes it from here first.
        /// </summary>
        private readonly List<BrotherMachineStandIn> standIns = new List<BrotherMachineStandIn>();
        /// <summary>
        /// Registered as the container's IIntervalScheduler instance, so discovery passes run only
        /// when a test calls Tick.
        /// </summary>
        private readonly ManualScheduler scheduler = new ManualScheduler();
        private WindsorContainer container;

        /// <summary>
        /// The OS adapters, reduced to loopback addresses: each is searched as its own broadcast
        /// address.
        /// </summary>
        private class LoopbackAdapters : INetworkAdapterManager
        {
            /// <summary>
            /// A copy of the array given; both address getters return fresh copies, so callers
            /// cannot change this list.
            /// </summary>
            private readonly List<string> addresses;

            public LoopbackAdapters(string[] addresses)
            {
                this.addresses = addresses.ToList();
            }

            /// <summary>
            /// Adding and removing handlers does nothing, so no subscriber is ever told the
            /// adapters changed.
            /// </summary>
            public event AdaptersChangedEventHandler AdaptersChanged { add { } remove { } }

            public List<string> GetAdapterIPs() => addresses.ToList();
            public List<string> GetBroadcastAdapterIPs() => addresses.ToList();
            public List<NetworkInterface> GetNetworkInterfaces() => new List<NetworkInterface>();
            /// <summary>
            /// Both best-adapter lookups return the first address whatever device or client is
            /// asked about, so Wire needs at least one address.
            /// </summary>
            public string GetBestAdapterIPForDevice(DeviceModel device, string wifiSSID = null) => addresses[0];
            public string GetBestAdapterIPForClient(string clientIP) => addresses[0];

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// In place of the interval timer: a discovery pass runs when the test calls Tick, so each
        /// pass is complete before the test looks at its result.
        /// </summary>
        private class ManualScheduler : IIntervalScheduler
        {
            /// <summary>
            /// Raised by Tick on a pool thread; the task Tick returns completes once every handler
            /// has returned, so a synchronous discovery pass is finished when the test resumes, and
            /// with no subscriber nothing is raised.
            /// </summary>
            public event EventHandler<EventArgs> Triggered;

            public void Start()
            {
            }

            public void Stop()
            {
            }

            /// <summary>On a pool thread, as the timer raises it.</summary>
            public Task Tick() => Task.Run(() => Triggered?.Invoke(this, EventArgs.Empty));
        }

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            container?.Dispose();
            foreach (var standIn in standIns)
            {
                await standIn.DisposeAsync();
            }
            // Pooled SQLite connections can keep the file open; clearing the pools lets
            // File.Delete remove it, and File.Delete does nothing if the file was never created.
            SQLiteConnection.ClearAllPools();
            File.Delete(path);
        }

        /// <summary>
        /// The installer's registrations for the Brother classes, with test settings, this test's
        /// database file, loopback adapters and the engine stand-in.
        /// </summary>
        private WindsorContainer Wire(params string[] adapterIPs)
        {
            // Kept in the field so DisposeAsync can dispose it; each test calls Wire once.
            container = new WindsorContainer();
            container.RegisterTypedFactories();
            // SNMPDiscoverer and BrotherHttpsClient are transient, so each factory call gets a new
            // one; the other components take Windsor's default singleton lifestyle and are shared
            // within this container. The 30-second discovery interval is passed in, but passes
            // only come from Tick.
            container.Register(
                Component.For<ISNMPDiscovererFactory>().AsFactory(),
                Component.For<ISchedulerFactory>().AsFactory(),
                Component.For<IIntervalScheduler>().Instance(scheduler),
                Component.For<IMachineLockRegistry>().ImplementedBy<MachineLockRegistry>(),
                Component.For<IApplicationSettingsProvider>().Instance(new TestSettings()),
                Component.For<INetworkAdapterManager>().Instance(new LoopbackAdapters(adapterIPs)),
                Component.For<IDatabase>().ImplementedBy<Database>(),
                Component.For<IDatabaseSecurity>().ImplementedBy<NullDatabaseSecurity>(),
                Component.For<IDatabaseContext>().ImplementedBy<DatabaseContext>().DependsOn(Dependency.OnValue("filePath", path)),
                Component.For<INativeInteropInterface>().Instance(new NativeEngineStandIn()),
                Component.For<IDesignConverter>().ImplementedBy<DesignConverter>(),
                Component.For<IBrotherMachineManager>().ImplementedBy<BrotherMachineManager>(),
                Component.For<ISNMPDiscoverer>().ImplementedBy<SNMPDiscoverer>().LifestyleTransient(),
                Component.For<IBrotherMachineDiscoverer>().ImplementedBy<BrotherMachineDiscoverer>().DependsOn(Dependency.OnValue("discoveryInterval", TimeSpan.FromSeconds(30))),
                Component.For<IBrotherHttpsClient>().ImplementedBy<BrotherHttpsClient>().LifestyleTransient());
            return container;
        }

        private async Task<BrotherMachineStandIn> StartAsync(string address, string mac = Mac)
        {
            // The MAC defaults to Mac, matching the machines NewMachine builds.
            var standIn = new BrotherMachineStandIn(IPAddress.Parse(address)) { MACAddress = mac };
            // Added before StartAsync so the listener is still disposed if starting it throws.
            standIns.Add(standIn);
            await standIn.StartAsync();
            return standIn;
        }

        private List<BrotherMachine> Stored()
        {
            // A separate context on the same file reads what the manager persisted rather than its
            // in-memory objects; the using declaration disposes it after the list has been read.
            using var context = new DatabaseContext(path, new NullDatabaseSecurity());
            return new Database(context).ReadBrotherMachines();
        }

        private static BrotherMachine NewMachine(IPAddress ipAddress, MachineConnectionNetworkStatus status, int memoryAvailable)
        {
            // Every machine built here has Mac, memory size 8,000,000 and maximum upload
            // 2,000,000, the same values the discovery test reads back from the listener; only
            // address, status and free memory vary.
            return new BrotherMachine("Front", Mac, ipAddress, status, 6, 1, "PR680W", "Brother", false, "1.00",
                8000000, memoryAvailable, 2000000, new OutputFileTypeData("Brother PES", ".PES"));
        }

        /// <summary>
        /// As ESRequestHandler starts it for a push; returns once the task has ended.
        /// </summary>
        private BrotherMachineUploadTask Push(DesignConversionOptions options = null)
        {
            // The constructor receives everything the task uses and no start call follows, so the
            // work is already under way when it returns; the design is always Design, named
            // rose.wbu and aimed at Mac.
            var task = new BrotherMachineUploadTask(new MemoryStream(Design), "rose.wbu", Mac, options,
                container.Resolve<IBrotherMachineManager>(), container.Resolve<IBrotherHttpsClientFactory>(),
                container.Resolve<IDesignConverter>(), container.Resolve<INativeInteropInterface>());
            // Polls IsCompleted for up to 15 seconds and fails the test if the task has not ended
            // by then.
            Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, TimeSpan.FromSeconds(15)));
            return task;
        }

        [Fact]
        public async Task DiscoveryFindsTheMachineWithItsDetails()
        {
            // Started with the lower-case MAC, yet the assertion below expects discovery to report
            // the upper-case Mac.
            await StartAsync("127.0.0.1", "0a:1b:2c:3d:4e:5f");
            var discoverer = Wire("127.0.0.1").Resolve<IBrotherMachineDiscoverer>();

            // One pass is enough: the machine is found on the first search of the loopback
            // address.
            await scheduler.Tick();

            var found = Assert.Single(discoverer.OnlineMachines);
            Assert.Equal((Mac, "Machine stand-in", "PR680W", "Brother", "1.00"),
                (found.MACAddress, found.Name, found.MachineModel, found.MachineBrand, found.FirmwareVersion));
            // Free memory of 4,000,000 out of 8,000,000 and the 2,000,000 upload limit come from
            // the listener's replies; no stored machine exists in this test.
            Assert.Equal((4000000, 8000000, 2000000, 6), (found.MemoryAvailable, found.MemorySize, found.MaxUploadSize, found.NeedlesCount));
            Assert.Equal(IPAddress.Loopback, found.IPAddress);
        }

        [Fact]
        public async Task OnlySewingMachinesOfAKnownModelAreKept()
        {
            // Three listeners: a plain machine, one answering with another MachineID and one whose
            // Description reads as a printer; only the first is kept.
            await StartAsync("127.0.0.1");
            (await StartAsync("127.0.0.2", "02:00:00:00:00:02")).MachineID = "9912345678";
            (await StartAsync("127.0.0.4", "02:00:00:00:00:04")).Description = "brother printer";
            var discoverer = Wire("127.0.0.1", "127.0.0.2", "127.0.0.4").Resolve<IBrotherMachineDiscoverer>();

            await scheduler.Tick();

            Assert.Equal(Mac, Assert.Single(discoverer.OnlineMachines).MACAddress);
        }

        [Fact]
        public async Task ManagerStoresMachinesAndFollowsThemThroughDiscovery()
        {
            var standIn = await StartAsync("127.0.0.1");
            var manager = Wire("127.0.0.1").Resolve<IBrotherMachineManager>();
            // Added with no address and Disconnected, as for a machine known only from the
            // database; the Stored check right after shows AddMachine writes it to the file at
            // once.
            manager.AddMachine(NewMachine(null, MachineConnectionNetworkStatus.Disconnected, 0));
            Assert.Equal("Front", Stored().Single().Name);
            // The same object is checked after each pass, which shows discovery updates the
            // manager's machine in place.
            var machine = manager.GetMachine(Mac);

            await scheduler.Tick();
            Assert.Equal((MachineConnectionNetworkStatus.Connected, IPAddress.Loopback), (machine.NetworkStatus, machine.IPAddress));

            // After the next pass, StorageUsed is (8,000,000 − 1,000,000) / 8,000,000 = 0.875, and
            // the new free memory and firmware also reach the file.
            standIn.StorageFree = 1000000;
            standIn.Version = "1.01";
            await scheduler.Tick();
            Assert.Equal((1000000, "1.01"), (machine.MemoryAvailable, machine.FirmwareVersion));
            Assert.Equal(0.875, machine.StorageUsed);
            Assert.Equal((1000000, "1.01"), (Stored().Single().MemoryAvailable, Stored().Single().FirmwareVersion));

            // Removed from the list before disposing, so DisposeAsync does not dispose it a second
            // time; the next pass finds nothing at the address.
            standIns.Remove(standIn);
            await standIn.DisposeAsync();
            await scheduler.Tick();
            Assert.Equal((MachineConnectionNetworkStatus.Disconnected, null), (machine.NetworkStatus, machine.IPAddress));

            // Removal clears both the manager's list and the stored row.
            manager.RemoveMachine(Mac);
            Assert.Empty(manager.Machines);
            Assert.Empty(Stored());
        }

        [Fact]
        public async Task PushDeliversTheConvertedDesignAndKeepsTheGivenOptions()
        {
            var standIn = await StartAsync("127.0.0.1");
            var manager = Wire("127.0.0.1").Resolve<IBrotherMachineManager>();
            // Already Connected at loopback with 4,000,000 bytes free, so no discovery pass is
            // needed before the push.
            manager.AddMachine(NewMachine(IPAddress.Loopback, MachineConnectionNetworkStatus.Connected, 4000000));

            // The options ask for .PES and rotation; the upload keeps the design's base name with
            // that extension, and the rotation flag is saved on the machine and in the file.
            Assert.Equal(TaskState.Succeeded, Push(new DesignConversionOptions(".PES", true)).State);

            var upload = Assert.Single(standIn.Uploads);
            Assert.Equal("rose.PES", upload.FileName);
            Assert.Equal(Design, upload.Content);
            Assert.True(manager.GetMachine(Mac).RotateDesign);
            Assert.True(Stored().Single().RotateDesign);
        }

        [Fact]
        public async Task PushToAFullOrDisconnectedMachineEndsWithItsState()
        {
            var standIn = await StartAsync("127.0.0.1");
            var manager = Wire("127.0.0.1").Resolve<IBrotherMachineManager>();

            // Less free memory than the design: refused before anything is sent.
            manager.AddMachine(NewMachine(IPAddress.Loopback, MachineConnectionNetworkStatus.Connected, Design.Length - 1));
            Assert.Equal(TaskState.StorageFull, Push().State);

            // Free memory unknown: the machine itself answers 413.
            standIn.Full = true;
            manager.AddMachine(NewMachine(IPAddress.Loopback, MachineConnectionNetworkStatus.Connected, 0));
            Assert.Equal(TaskState.StorageFull, Push().State);

            // As discovery leaves a machine it has lost.
            var machine = manager.GetMachine(Mac);
            (machine.IPAddress, machine.NetworkStatus) = (null, MachineConnectionNetworkStatus.Disconnected);
            var task = Push();
            Assert.False(task.IsFaulted);
            Assert.Equal(TaskState.ServerError, task.State);
            // None of the three pushes left an upload: the first was never sent, the second was
            // refused with 413 and the last had no address.
            Assert.Empty(standIn.Uploads);
        }
    }
}
