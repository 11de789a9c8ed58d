using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace ElmeTia.Model.Database
{
    public class DatabaseContext : DbContext, IDatabaseContext
    {
        /// <summary>
        /// Opened by OnConfiguring and handed to EF already keyed; Dispose releases it after the
        /// base context.
        /// </summary>
        private DbConnection connection;
        public string DatabaseFilePath { get; }

        private readonly IDatabaseSecurity dbSecurity;
        /// <summary>
        /// Name of the assembly EF searches for migration classes when Migrate runs.
        /// </summary>
        private readonly string migrationsAssembly = "ECMigrations";

        public DbSet<DesignFileItem> DesignFileItems { get; set; }
        public DbSet<DeviceModel> Devices { get; set; }
        public DbSet<KeyDbValues> KeyValues { get; set; } // Table of entry values for encryption keys
        public DbSet<BrotherMachine> BrotherMachines { get; set; }
        public DbSet<HappyMachine> HappyMachines { get; set; }


        /// <summary>
        /// System.Data.SQLite loads e_sqlite3, which ignores PRAGMA key; SQLite3 Multiple Ciphers
        /// (sqlite3mc) is loaded in its place so the key encrypts the file.
        /// </summary>
        static DatabaseContext()
        {
            // Runs once before the first instance is built; returning IntPtr.Zero for any other
            // library name leaves it to the default loader.
            NativeLibrary.SetDllImportResolver(typeof(SQLiteConnection).Assembly, (name, assembly, searchPath) =>
                name == "e_sqlite3" ? NativeLibrary.Load("sqlite3mc", assembly, searchPath) : IntPtr.Zero);
        }

        public DatabaseContext(string filePath, IDatabaseSecurity dbSecurity)
        {
            this.dbSecurity = dbSecurity;
            DatabaseFilePath = filePath;

            // Generate a random password only if the DB is not yet created
            if(!File.Exists(DatabaseFilePath))
            {
                dbSecurity.GeneratePassword();
            }

            // Creates the file if needed and applies pending migrations, so the schema is current
            // before any query runs.
            Database.Migrate();
        }


        public override void Dispose()
        {
            base.Dispose();
            connection.Dispose();
        }


        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The connection is opened here rather than by EF, so the key is sent before any other
            // statement touches the file.
            connection = new SQLiteConnection($"Data Source={DatabaseFilePath};");
            connection.Open();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"PRAGMA key = '{dbSecurity.RetrievePassword()?.Replace("'", "''")}';";
                command.ExecuteNonQuery();
            }

            // Dispose of the password as it will not be reused until the system is restarted
            dbSecurity.Dispose();

            // Instruct EF to use the opened and decrypted sqlite database
            optionsBuilder.UseSqlite(connection, (SqliteDbContextOptionsBuilder options) =>
            {
                // Without this, EF looks for migrations in the context's own assembly.
                options.MigrationsAssembly(migrationsAssembly);
            });

            base.OnConfiguring(optionsBuilder);
        }


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Each configuration class below sets the table name, key, column rules and owned
            // types for one entity set.
            modelBuilder.ApplyConfiguration(new DeviceConfiguration());
            modelBuilder.ApplyConfiguration(new DesignFileItemConfiguration());
            modelBuilder.ApplyConfiguration(new KeyStorageConfiguration());
            modelBuilder.ApplyConfiguration(new BrotherMachineConfiguration());
            modelBuilder.ApplyConfiguration(new HappyMachineConfiguration());

            base.OnModelCreating(modelBuilder);
        }
    }


    internal class DeviceConfiguration : IEntityTypeConfiguration<DeviceModel>
    {
        public void Configure(EntityTypeBuilder<DeviceModel> builder)
        {
            builder.ToTable("Devices");

            builder.HasKey(device => device.ID);
            // The device ID is the primary key: a required column of at most 128 characters.
            builder.Property(device => device.ID).HasMaxLength(128).IsRequired();
            builder.Property(device => device.FirmwareVersion).HasMaxLength(128).IsRequired();
            builder.Property(device => device.FirmwareVariant).IsRequired();
            // SSIDs are capped at 32 characters, the Wi-Fi SSID limit.
            builder.Property(device => device.NetworkSSID).HasMaxLength(32).IsRequired();
            builder.Property(device => device.SecurityType).IsRequired();
            builder.Property(device => device.Name).HasMaxLength(128).IsRequired();
            builder.Property(device => device.MemorySize).IsRequired();
            builder.Property(device => device.StorageUsed).IsRequired();
            builder.Property(device => device.MemoryAvailable).IsRequired();
            builder.Property(device => device.AutoDeletionEnabled).IsRequired();
            // The only optional device column; null means no queued value, and new rows default to
            // null.
            builder.Property(device => device.QueuedAutoDeletionEnabledValue).HasDefaultValue(null).IsRequired(false);
            builder.Property(device => device.AutoDeletionOnPull).IsRequired();
            builder.Property(device => device.IsUpdating).IsRequired();
            // A database default of false is set; EF leaves the column out of an insert when the
            // property holds false, so the column default applies.
            builder.Property(device => device.IsLegal).HasDefaultValue(false).IsRequired();
            builder.Property(device => device.EnableCompatibilityMode).HasDefaultValue(false).IsRequired();
            builder.Property(device => device.RotateDesign).IsRequired();
            builder.Property(device => device.OutputFolder).IsRequired();
            builder.Property(device => device.SerialEnabled).IsRequired();
            builder.Property(device => device.BasicAuthPassword).IsRequired().HasMaxLength(128);
            builder.Property(device => device.MachineModel).HasMaxLength(128).IsRequired();
            builder.Property(device => device.HeadsCount).IsRequired();
            builder.Property(device => device.NeedlesCount).IsRequired();
            builder.Property(device => device.MachineBrand).HasMaxLength(128).IsRequired();


            // Both sub-objects are owned by the device: they are saved and loaded with it and are
            // mapped by the configurators below.
            builder.OwnsOne(device => device.EmulationProfile, new USBEmulationProfileConfiguration().Configure);
            builder.OwnsOne(device => device.OutputFileType, new OutputFileTypeDataConfiguration().Configure);

            // Remove des données non persistentes
            builder.Ignore("MachineStatus");
            builder.Ignore("NetworkStatus");
            builder.Ignore("LEDConfigHistory");
            builder.Ignore("SerialConnection");
            builder.Ignore("NetworkConnection");
        }
    }


    internal class USBEmulationProfileConfiguration
    {
        public void Configure(OwnedNavigationBuilder<DeviceModel, USBEmulationProfile> builder)
        {
            builder.ToTable("EmulationProfiles");
            // Profile rows reference their device through a shadow ECDeviceID foreign key, which
            // also serves as their key.
            builder.WithOwner().HasForeignKey("ECDeviceID");

            builder.Property(profile => profile.VendorID).IsRequired();
            builder.Property(profile => profile.ProductID).IsRequired();
            builder.Property(profile => profile.Manufacturer).IsRequired();
            builder.Property(profile => profile.ProductName).IsRequired();
        }
    }


    internal class OutputFileTypeDataConfiguration
    {
        public void Configure(OwnedNavigationBuilder<DeviceModel, OutputFileTypeData> builder)
        {
            builder.ToTable("OutputFileTypes");
            // Same shadow ECDeviceID link to the owning device as the emulation profile.
            builder.WithOwner().HasForeignKey("ECDeviceID");

            builder.Property(outputFileType => outputFileType.Description).IsRequired();
            builder.Property(outputFileType => outputFileType.Extension).IsRequired();
        }
    }

    internal class KeyStorageConfiguration : IEntityTypeConfiguration<KeyDbValues>
    {
        public void Configure(EntityTypeBuilder<KeyDbValues> builder)
        {
            builder.ToTable("KeyStorage");

            // ContainerName is the primary key; the one-row limit itself is enforced by
            // Database.AddKeyValues, not by this mapping.
            builder.HasKey(keyStorage => keyStorage.ContainerName);

            builder.Property(keyStorage => keyStorage.SSHPublicKey).IsRequired();

            // Should keep a fixed value
            builder.Property(keyStorage => keyStorage.ContainerName).IsRequired();
        }
    }
}
