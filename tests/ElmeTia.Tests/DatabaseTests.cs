/*
 * Exercises Database over DatabaseContext on a temporary SQLite file. Open is called again between
 * writes and reads, so each check reads what reached the file rather than objects a context is
 * tracking. The tests cover devices with their emulation profile and output file type, designs
 * with and without contents, Brother and Happy machines, and the single key-values row. They also
 * cover a keyed database file and upgrading a file created at the first migration. Dispose closes
 * the last context, clears the SQLite pools and deletes the file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Database;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The store as the installer joins it: Database over DatabaseContext on a file, migrated from
    /// the ECMigrations assembly.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, as xUnit creates one instance for each test.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// The only open context; Open replaces it and Dispose closes whichever came last.
        /// </summary>
        private DatabaseContext context;

        private Database Open()
        {
            // Disposing the previous context first keeps at most one context open on the file; a
            // Database returned by an earlier Open is left on a disposed context and must not be
            // used afterwards.
            context?.Dispose();
            context = new DatabaseContext(path, new NullDatabaseSecurity());
            return new Database(context);
        }

        public void Dispose()
        {
            context?.Dispose();
            // Clearing the pools releases connections that would otherwise keep the file open, so
            // File.Delete can remove it.
            SQLiteConnection.ClearAllPools();
            File.Delete(path);
        }

        private static DeviceModel NewDevice(string id)
        {
            // Fills every column the tests read back, including the nested profile and file type,
            // which the first-migration schema keeps in the EmulationProfiles and OutputFileTypes
            // tables keyed by ECDeviceID.
            return new DeviceModel(id)
            {
                Name = "Hub " + id,
                FirmwareVersion = "1.2.3",
                NetworkSSID = "workshop",
                OutputFolder = "EMB/embf/",
                BasicAuthPassword = "secret",
                MachineModel = "PR1055X",
                MachineBrand = "Brother",
                MemorySize = 32000000,
                EmulationProfile = new USBEmulationProfile("0x057b", "0x0010", "Y-E Data", "Reader"),
                OutputFileType = new OutputFileTypeData("Tajima DST", ".DST"),
            };
        }

        [Fact]
        public void DevicesWithTheirProfileAndFileTypeAreStoredUpdatedAndRemoved()
        {
            // Each Open disposes the previous context, so the read on the next line comes from the
            // file.
            Open().InsertOrUpdateDevice(NewDevice("D1"));

            var stored = Open().ReadDevices().Single();
            Assert.Equal("Hub D1", stored.Name);
            Assert.Equal("EMB/embf/", stored.OutputFolder);
            Assert.Equal("0x057b", stored.EmulationProfile.VendorID);
            Assert.Equal("Reader", stored.EmulationProfile.ProductName);
            Assert.Equal(".DST", stored.OutputFileType.Extension);

            // A new object with the existing ID D1: InsertOrUpdateDevices updates D1, including
            // its profile and file type, and inserts D2 in the same call.
            var copy = NewDevice("D1");
            copy.Name = "Renamed";
            copy.OutputFileType = new OutputFileTypeData("Brother PES", ".PES");
            copy.EmulationProfile = new USBEmulationProfile("0x0781", "0x5581", "SanDisk Corp.", "Ultra");
            var database = Open();
            database.InsertOrUpdateDevices(new[] { copy, NewDevice("D2") });

            var devices = Open().ReadDevices().OrderBy(device => device.ID).ToList();
            Assert.Equal(new[] { "D1", "D2" }, devices.Select(device => device.ID));
            Assert.Equal("Renamed", devices[0].Name);
            Assert.Equal(".PES", devices[0].OutputFileType.Extension);
            Assert.Equal("Ultra", devices[0].EmulationProfile.ProductName);

            database = Open();
            // RemoveDevice is given a new object carrying D1's ID, so removal goes by ID, not by
            // the instance that was read.
            database.RemoveDevice(NewDevice("D1"));
            Assert.Equal("D2", Open().ReadDevices().Single().ID);
        }

        [Fact]
        public void DesignsKeepTheirContentsButListingsLeaveThemOut()
        {
            var contents = new byte[] { 1, 2, 3, 4, 5 };
            var database = Open();
            // The listing drops Contents but keeps Size, 5 here, and the modification time as it
            // was stored.
            database.InsertDesign(new DesignFileItem("rose.pes", contents, new DateTime(2026, 1, 2, 3, 4, 5)));
            database.InsertDesign(new DesignFileItem("tulip.pes", new byte[] { 9 }, DateTime.UtcNow));

            database = Open();
            var listed = database.ReadDesignsWithoutContents().Single(design => design.Name == "rose.pes");
            Assert.Null(listed.Contents);
            Assert.Equal(5, listed.Size);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), listed.DateModified);
            Assert.Equal(contents, database.GetDesignItem("rose.pes").Contents);
            // An unknown name gives null rather than an exception.
            Assert.Null(database.GetDesignItem("lily.pes"));

            // Removal takes the item read back through this same context.
            database.RemoveDesign(database.GetDesignItem("rose.pes"));
            Assert.Equal(new[] { "tulip.pes" }, Open().ReadDesignsWithoutContents().Select(design => design.Name));
            // ClearDesignTable empties the table, taking the remaining tulip.pes with it.
            Open().ClearDesignTable();
            Assert.Empty(Open().ReadDesignsWithoutContents());
        }

        [Fact]
        public void MachinesAndKeyValuesRoundTrip()
        {
            var database = Open();
            database.InsertOrUpdateBrotherMachine(new BrotherMachine("Front", "AA:BB:CC:DD:EE:FF", IPAddress.Loopback, MachineConnectionNetworkStatus.Connected,
                10, 1, "PR1055X", "Brother", true, "4.6", 32000000, 1000, 5000000, new OutputFileTypeData("Brother PES", ".PES")));
            database.InsertOrUpdateHappyMachine(new HappyMachine("Back", "11:22:33:44:55:66", MachineConnectionNetworkStatus.Connected, IPAddress.Loopback,
                12, 2, "HCS3", false, new OutputFileTypeData("Happy TAP", ".TAP")));
            // A new file has no key values; AddKeyValues allows one row, and a second call throws
            // InvalidOperationException without replacing it, as the SSH key read later shows.
            Assert.False(database.HasKeyValues());
            database.AddKeyValues(new KeyDbValues { ContainerName = "hub", SSHPublicKey = "ssh-rsa AAAA" });
            Assert.Throws<InvalidOperationException>(() => database.AddKeyValues(new KeyDbValues { ContainerName = "other", SSHPublicKey = "x" }));

            database = Open();
            var brother = database.ReadBrotherMachines().Single();
            Assert.Equal("Front", brother.Name);
            Assert.Equal(5000000, brother.MaxUploadSize);
            Assert.Equal(".PES", brother.OutputFileType.Extension);
            var happy = database.ReadHappyMachines().Single();
            Assert.Equal("HCS3", happy.MachineModel);
            Assert.Equal(".TAP", happy.OutputFileType.Extension);
            Assert.Equal("ssh-rsa AAAA", database.GetKeyValues().SSHPublicKey);

            // With returns a copy with the needles count and file type changed;
            // InsertOrUpdateHappyMachine updates the stored row rather than adding one, since
            // Single still succeeds and reads 15 and .DST.
            database.InsertOrUpdateHappyMachine(happy.With(needlesCount: 15, outputFileType: new OutputFileTypeData("Happy DST", ".DST")));
            // Removal uses the machine read back, after which no Brother machine is stored.
            database.RemoveBrotherMachine(brother);

            database = Open();
            Assert.Empty(database.ReadBrotherMachines());
            Assert.Equal(15, database.ReadHappyMachines().Single().NeedlesCount);
            Assert.Equal(".DST", database.ReadHappyMachines().Single().OutputFileType.Extension);
        }

        [Fact]
        public void AKeyedFileIsUnreadableWithoutItsKeyAndAnEmptyKeyKeepsItPlain()
        {
            // The plain file is this test's own path, opened with NullDatabaseSecurity.
            Open().InsertDesign(new DesignFileItem("plain.pes", new byte[] { 1 }, DateTime.UtcNow));
            var keyedPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // A second file, written with FixedKey supplying the key; disposing the context and
            // clearing the pools releases it before its raw bytes are read.
            using (var keyed = new DatabaseContext(keyedPath, new FixedKey("hub'key")))
            {
                new Database(keyed).InsertDesign(new DesignFileItem("rose.pes", new byte[] { 1, 2 }, DateTime.UtcNow));
            }
            SQLiteConnection.ClearAllPools();

            try
            {
                // SQLite writes the text header "SQLite format 3" at the start of an unencrypted
                // file; the keyed file lacks it, and opening it without the key fails with
                // SQLite's "not a database" error.
                Assert.StartsWith("SQLite format 3", File.ReadAllText(path));
                Assert.DoesNotContain("SQLite format 3", File.ReadAllText(keyedPath));
                Assert.Contains("not a database", Assert.ThrowsAny<Exception>(() => new DatabaseContext(keyedPath, new NullDatabaseSecurity())).Message);
                // The same key opens it again and returns the stored bytes.
                using (var keyed = new DatabaseContext(keyedPath, new FixedKey("hub'key")))
                {
                    Assert.Equal(new byte[] { 1, 2 }, new Database(keyed).GetDesignItem("rose.pes").Contents);
                }
            }
            finally
            {
                // In finally, so the keyed file is removed when an assertion fails too.
                SQLiteConnection.ClearAllPools();
                File.Delete(keyedPath);
            }
        }

        /// <summary>A database key as the Windows protected setting would give it.</summary>
        private class FixedKey : NullDatabaseSecurity, IDatabaseSecurity
        {
            private readonly string key;

            public FixedKey(string key) => this.key = key;

            /// <summary>
            /// Because the class lists IDatabaseSecurity again, this explicit member re-implements
            /// RetrievePassword: calls through the interface get the fixed key, while everything
            /// else comes from NullDatabaseSecurity.
            /// </summary>
            string IDatabaseSecurity.RetrievePassword() => key;
        }

        [Fact]
        public void AFileAtTheFirstMigrationUpgradesWithoutLosingRows()
        {
            // Builds a file as it stood after the first migration, fills it with rows in that
            // schema, then lets Open bring it up to the latest schema.
            string firstMigrationScript;
            var scratch = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Opening a context brings a new file fully up to date, which the assertion checks;
            // this scratch context only serves to generate the SQL from an empty database up to
            // the first migration.
            using (var latest = new DatabaseContext(scratch, new NullDatabaseSecurity()))
            {
                // The generated script also records that migration in EF's history table, so the
                // later Open runs only the migrations after it.
                firstMigrationScript = latest.GetService<IMigrator>().GenerateScript(Migration.InitialDatabase, "20190919061140_InitialCreate");
                Assert.Equal(latest.Database.GetMigrations(), latest.Database.GetAppliedMigrations());
            }
            using (var connection = new SQLiteConnection($"Data Source={path};"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // The rows use the first migration's columns; the device's Tag column holds the
                // value the upgraded schema returns as Name.
                command.CommandText = firstMigrationScript +
                    "INSERT INTO Designs (Name, Contents, Size, DateModified) VALUES ('old.dst', X'0102', 2, '2020-01-01 00:00:00');" +
                    "INSERT INTO Devices (ID, OutputFolder, NetworkSSID, MemorySize, StorageUsed, RotateDesign, Tag, IsUpdating, AutoDeletionOnPull, AutoDeletionEnabled, FirmwareVersion) " +
                    "VALUES ('OLD1', '', 'net', 1440000, 0.5, 0, 'Old hub', 0, 0, 1, '0.9.0');" +
                    "INSERT INTO EmulationProfiles (ECDeviceID, ProductID, VendorID, ProductName, Manufacturer) VALUES ('OLD1', '0x5535', '0x0781', 'Cruzer', 'SanDisk');" +
                    "INSERT INTO OutputFileTypes (ECDeviceID, Description, Extension, Type) VALUES ('OLD1', 'Tajima DST', '.DST', 0);";
                command.ExecuteNonQuery();
            }
            // Pools are cleared so the scratch file can be deleted; path stays for Open to
            // migrate.
            SQLiteConnection.ClearAllPools();
            File.Delete(scratch);

            var database = Open();
            // No migration is left pending after opening, and the device, its profile, its file
            // type and the design all read back intact.
            Assert.Empty(context.Database.GetPendingMigrations());
            var device = database.ReadDevices().Single();
            Assert.Equal("Old hub", device.Name);
            Assert.Equal(1440000, device.MemorySize);
            Assert.Equal("Cruzer", device.EmulationProfile.ProductName);
            Assert.Equal(".DST", device.OutputFileType.Extension);
            Assert.Equal(new byte[] { 1, 2 }, database.GetDesignItem("old.dst").Contents);
        }
    }
}
