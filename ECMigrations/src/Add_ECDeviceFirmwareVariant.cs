/*
 * Migration that adds a non-nullable integer FirmwareVariant column to the Devices table and
 * removes it on rollback. Up and Down are schema inverses, though Down discards the stored values.
 * BuildTargetModel records the whole entity model as it stands once Up has run, with Devices now
 * including FirmwareVariant. That model has to agree with the schema Up produces.
 */
using System;
using ElmeTia.Model.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ECMigrations.Migrations
{
    /// <summary>
    /// DbContext ties this migration to DatabaseContext. The Migration attribute gives the ID that
    /// orders it among the migrations and that the history table records once it is applied.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20211116003437_Add_ECDeviceFirmwareVariant")]
    public class Add_ECDeviceFirmwareVariant : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a value for rows already in Devices, so every existing
            // device gets 0; this migration sets no other value for them.
            migrationBuilder.AddColumn<int>(
                name: "FirmwareVariant",
                table: "Devices",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored variant, and running Up again brings each
            // row back as 0.
            migrationBuilder.DropColumn(
                name: "FirmwareVariant",
                table: "Devices");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            modelBuilder.Entity("ElmeTia.Model.Database.KeyDbValues", b =>
                {
                    b.Property<string>("ContainerName")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("SSHPublicKey")
                        .IsRequired();

                    b.HasKey("ContainerName");

                    b.ToTable("KeyStorage");
                });

            modelBuilder.Entity("ElmeTia.Model.DesignFileItem", b =>
                {
                    b.Property<string>("Name")
                        .ValueGeneratedOnAdd();

                    b.Property<byte[]>("Contents");

                    b.Property<DateTime>("DateModified");

                    b.Property<int>("Size");

                    b.HasKey("Name");

                    b.ToTable("Designs");
                });

            modelBuilder.Entity("ElmeTia.Model.ECDevice", b =>
                {
                    b.Property<string>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AutoDeletionEnabled");

                    b.Property<bool>("AutoDeletionOnPull");

                    b.Property<string>("BasicAuthPassword")
                        .IsRequired();

                    // HasDefaultValue puts a database default on the column. With
                    // ValueGeneratedOnAdd, an insert whose value is still false can leave the
                    // column out and let the database supply it.
                    b.Property<bool>("EnableCompatibilityMode")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    // This is the column Up adds, and its presence is what separates this model
                    // from the one before this migration.
                    b.Property<int>("FirmwareVariant");

                    b.Property<string>("FirmwareVersion")
                        .IsRequired();

                    b.Property<int>("HeadsCount");

                    b.Property<bool>("IsLegal")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    b.Property<bool>("IsUpdating");

                    b.Property<string>("MachineBrand")
                        .IsRequired();

                    b.Property<string>("MachineModel")
                        .IsRequired();

                    b.Property<int>("MemoryAvailable");

                    b.Property<int>("MemorySize");

                    // Name and NetworkSSID are the only length-capped strings on the device, at
                    // 128 and 32 characters, and both are Unicode; the other required strings have
                    // no length limit in the model.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128)
                        .IsUnicode(true);

                    b.Property<string>("NetworkSSID")
                        .IsRequired()
                        .HasMaxLength(32)
                        .IsUnicode(true);

                    b.Property<string>("OutputFolder")
                        .IsRequired();

                    // This is the only nullable value on the device, so a new row starts with no
                    // queued setting until one is stored.
                    b.Property<bool?>("QueuedAutoDeletionEnabledValue")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(null);

                    b.Property<bool>("RotateDesign");

                    b.Property<int>("SecurityType");

                    b.Property<bool>("SerialEnabled");

                    b.Property<double>("StorageUsed");

                    b.HasKey("ID");

                    b.ToTable("Devices");
                });

            // The owned types are set up in a second block for the same entity. Each lives in its
            // own table whose key is also a foreign key to Devices.ID, so a device has at most one
            // row in each table, and deleting the device cascades to both.
            modelBuilder.Entity("ElmeTia.Model.ECDevice", b =>
                {
                    b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                        {
                            b1.Property<string>("ECDeviceID");

                            b1.Property<string>("Description")
                                .IsRequired();

                            b1.Property<string>("Extension")
                                .IsRequired();

                            b1.HasKey("ECDeviceID");

                            b1.ToTable("OutputFileTypes");

                            b1.HasOne("ElmeTia.Model.ECDevice")
                                .WithOne("OutputFileType")
                                .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsOne("ElmeTia.Model.USBEmulationProfile", "EmulationProfile", b1 =>
                        {
                            b1.Property<string>("ECDeviceID");

                            b1.Property<string>("Manufacturer")
                                .IsRequired();

                            b1.Property<string>("ProductID")
                                .IsRequired();

                            b1.Property<string>("ProductName")
                                .IsRequired();

                            b1.Property<string>("VendorID")
                                .IsRequired();

                            b1.HasKey("ECDeviceID");

                            b1.ToTable("EmulationProfiles");

                            b1.HasOne("ElmeTia.Model.ECDevice")
                                .WithOne("EmulationProfile")
                                .HasForeignKey("ElmeTia.Model.USBEmulationProfile", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
        }
    }
}
