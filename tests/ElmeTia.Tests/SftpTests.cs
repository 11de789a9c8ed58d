using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model.Database;
using ElmeTia.Model.Product;
using ElmeTia.Model.SFTP;
using ElmeTia.Model.Security;
using ElmeTia.Model;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Tests.Support;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.DesignTimeViewModels;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The device's storage as the transfers reach it: SFTP managers made through the typed
    /// factory by the destruction wrapper, with the hub's key, against OpenSSH on 127.0.0.1:22,
    /// while the device stand-in answers the unmount and remount calls.
    /// </summary>
    [Collection("Device")]
    public class SftpTests : IAsyncLifetime
    {
        private const string Password = "device-secret";

        private readonly DeviceStandIn deviceStandIn = new DeviceStandIn("D1", new IxsaraDeviceProdDiff().DeviceBasicAuthUsername, Password);
        private readonly WindsorContainer container;
        private readonly DeviceModel device;
        /// <summary>
        /// Stays null if InitializeAsync fails before creating it, hence the null-conditional
        /// dispose.
        /// </summary>
        private SftpServer sftp;

        public SftpTests()
        {
            var native = new NativeEngineStandIn();
            container = HubContainer.Create(new TestSettings(), native);
            container.Register(Component.For<IDatabase>().ImplementedBy<NullDatabase>());
            device = new DeviceModel("D1")
            {
                NetworkConnection = new DeviceNetworkConnection("127.0.0.1", Password, deviceStandIn.Certificate),
                MemorySize = 100,
            };
        }

        public async Task InitializeAsync()
        {
            await deviceStandIn.StartAsync();
            // The server accepts the key the hub's key storage holds.
            sftp = new SftpServer(container.Resolve<IKeyStorage>().SSHPublicKey);
        }

        public async Task DisposeAsync()
        {
            container.Dispose();
            await deviceStandIn.DisposeAsync();
            sftp?.Dispose();
        }

        [Fact]
        public void AManagerWorksOnTheUnmountedStorageAndRemountsItWhenDestroyed()
        {
            File.WriteAllBytes(sftp.PathOf("old.DST"), new byte[] { 1, 2, 3 });

            // Disposing the wrapper at the end of this block is what sends the remount checked
            // below.
            using (var wrapper = new BackgroundSFTPManagerDestructionWrapper(container.Resolve<ISFTPManagerFactory>()))
            {
                // Creating the manager is what unmounts the storage.
                var manager = wrapper.CreateManager(device);
                // Unmounted, then the status LED turns yellow.
                Assert.Equal(new[] { "unmount", "leds" }, deviceStandIn.Requests.Select(request => request.Endpoint));

                Assert.True(manager.CreateDirectory(device, "EMB/embf/"));
                Assert.True(manager.UploadFile(device, new MemoryStream(new byte[] { 4, 5 }), "EMB/embf/rose.PES"));
                // The uploaded folder and the pre-seeded file both appear at the root.
                Assert.Equal(new[] { "EMB", "old.DST" }, manager.ListRootDirectory(device).Select(file => file.Name).OrderBy(name => name));
                Assert.Equal(2, manager.GetFile(device, "/EMB/embf/rose.PES").Attributes.Size);
                var download = new MemoryStream();
                Assert.True(manager.DownloadFile(device, "/EMB/embf/rose.PES", download));
                Assert.Equal(new byte[] { 4, 5 }, download.ToArray());

                // Root files go; the EMB subfolder and its file are left.
                Assert.True(manager.DeleteRootFiles(device));
                Assert.False(manager.PathExists(device, "/old.DST"));
                Assert.True(manager.PathExists(device, "/EMB/embf/rose.PES"));
            }

            // LED requests may follow the remount, so they are skipped when finding the last
            // request.
            Assert.Equal("remount", deviceStandIn.Requests.Last(request => request.Endpoint != "leds").Endpoint);
            // 98 matches the 100 set as MemorySize less the 2 bytes of rose.PES, the only file
            // left.
            Assert.Equal(98, device.MemoryAvailable);

            // An unmount that fails with a server error still counts, so the next operation unmounts again.
            deviceStandIn.Fail("unmount", 500, 500, 500);
            // Resolved directly, with no wrapper, so each operation handles its own unmount.
            var plainManager = container.Resolve<ISFTPManager>();
            Assert.True(plainManager.PathExists(device, "/EMB"));
            Assert.True(plainManager.PathExists(device, "/EMB"));
            // One unmount came from the wrapper above; the other four came from the two calls
            // while the three queued 500 replies were answered.
            Assert.Equal(5, deviceStandIn.Requests.Count(request => request.Endpoint == "unmount"));
        }

        [Fact]
        public void TheFileManagersListingOfASubfolderHoldsTheParentFolder()
        {
            // EMB is empty, so the listing can only hold the parent entry.
            Directory.CreateDirectory(sftp.PathOf("EMB"));
            var files = new ManageDesignsDeviceViewModel(device, container.Resolve<ISFTPManagerFactory>(), new NullWaitCursorFactory());

            files.InitConnection();
            Assert.True(files.ChangeDirectory("EMB"));
            files.UpdateDirectoryList();
            // The collection stays readable after Dispose.
            files.Dispose();

            Assert.Equal(new[] { ".." }, files.FileCollection.Select(file => file.Name));
        }

        [Fact]
        public void UploadsRefuseToReplaceAFileWhenAskedAndFilesThatDoNotFitAndOtherFailuresAreFalse()
        {
            // 90 bytes against a MemorySize of 100.
            File.WriteAllBytes(sftp.PathOf("rose.PES"), new byte[90]);
            var manager = container.Resolve<ISFTPManager>();

            // With forceOverwrite false, an existing name throws instead of returning false.
            Assert.Throws<SftpFileOverwriteException>(() => manager.UploadFile(device, new MemoryStream(new byte[1]), "rose.PES", forceOverwrite: false));
            // 20 more bytes on top of the 90 already stored exceed 100, so the upload throws.
            Assert.Throws<SftpExceededStorageException>(() => manager.UploadFile(device, new MemoryStream(new byte[20]), "tulip.PES"));
            // With the default overwrite, the 100 bytes replace the 90-byte file and are accepted.
            Assert.True(manager.UploadFile(device, new MemoryStream(new byte[100]), "rose.PES"));
            // A missing file returns false rather than throwing.
            Assert.False(manager.DownloadFile(device, "/missing.PES", new MemoryStream()));

            // The refused tulip.PES was never written, and the replaced rose.PES holds the 100
            // bytes.
            Assert.Equal(new[] { "rose.PES" }, Directory.GetFiles(sftp.Storage).Select(Path.GetFileName));
            Assert.Equal(100, new FileInfo(sftp.PathOf("rose.PES")).Length);
        }
    }
}
