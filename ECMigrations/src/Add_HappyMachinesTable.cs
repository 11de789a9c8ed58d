/*
 * Adds the HappyMachines table to the database behind DatabaseContext, and records what the whole
 * entity model looks like after that change. Up creates the table, keyed by ID, with the owned
 * output-file-type values stored as two nullable columns in the same row, and Down drops it again.
 * BuildTargetModel does not touch the database; Entity Framework Core tooling reads it to compare
 * the model with later changes.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using ElmeTia.Model.Database;

namespace ECMigrations.Migrations
{
    /// <summary>
    /// Binds the migration to DatabaseContext, so migration tooling applies it only for that
    /// context.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260201235944_Add_HappyMachinesTable")]
    public class Add_HappyMachinesTable : Migration
    {
        /// <summary>
        /// Creates the table and its primary key in one operation, so no row can exist without an
        /// ID.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "HappyMachines",
                columns: table => new
                {
                    ID = table.Column<string>(maxLength: 128, nullable: false),
                    Name = table.Column<string>(maxLength: 128, nullable: false),
                    HeadsCount = table.Column<int>(nullable: false),
                    NeedlesCount = table.Column<int>(nullable: false),
                    MachineModel = table.Column<string>(maxLength: 128, nullable: false),
                    RotateDesign = table.Column<bool>(nullable: false),
                    OutputFileType_Extension = table.Column<string>(nullable: true),
                    OutputFileType_Description = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // ID is a non-nullable string with no database default, so each insert has to
                    // supply a value.
                    table.PrimaryKey("PK_HappyMachines", x => x.ID);
                });
        }

        /// <summary>
        /// Dropping the table also deletes every stored machine and its inline output-file-type
        /// values; nothing is copied elsewhere first.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "HappyMachines");
        }

        /// <summary>
        /// Describes the full model after this migration, not just the new table, so entities
        /// created by earlier migrations appear here as well.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling version produced this model; the database schema does
            // not depend on it.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // Properties are listed alphabetically rather than in class order, and this block
            // lists only scalar columns; the owned OutputFileType for this entity is added by a
            // second Entity call for the same name further down, and both calls configure one
            // entity type.
            modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
                {
                    b.Property<string>("ID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(128);

                    b.Property<string>("FirmwareVersion")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("HeadsCount");

                    b.Property<string>("MachineBrand")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<string>("MachineModel")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("MaxUploadSize");

                    b.Property<int>("MemoryAvailable");

                    b.Property<int>("MemorySize");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("NeedlesCount");

                    b.Property<bool>("RotateDesign");

                    b.HasKey("ID");

                    b.ToTable("BrotherMachines");
                });

            // The string key ContainerName identifies each stored row; SSHPublicKey is required
            // but has no length limit, so the provider maps it to an unbounded string column.
            modelBuilder.Entity("ElmeTia.Model.Database.KeyDbValues", b =>
                {
                    b.Property<string>("ContainerName")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("SSHPublicKey")
                        .IsRequired();

                    b.HasKey("ContainerName");

                    b.ToTable("KeyStorage");
                });

            // Designs are keyed by Name alone, so adding a second design with an existing name
            // conflicts on the primary key. Contents has no IsRequired, so it may be null.
            modelBuilder.Entity("ElmeTia.Model.DesignFileItem", b =>
                {
                    b.Property<string>("Name")
                        .ValueGeneratedOnAdd();

                    b.Property<byte[]>("Contents");

                    b.Property<DateTime>("DateAdded");

                    b.Property<DateTime>("DateModified");

                    b.Property<int>("Size");

                    b.HasKey("Name");

                    b.ToTable("Designs");
                });

            // Only NetworkSSID is limited to 32 characters; the other bounded strings are limited
            // to 128, and OutputFolder has no limit.
            modelBuilder.Entity("ElmeTia.Model.DeviceModel", b =>
                {
                    b.Property<string>("ID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(128);

                    b.Property<bool>("AutoDeletionEnabled");

                    b.Property<bool>("AutoDeletionOnPull");

                    b.Property<string>("BasicAuthPassword")
                        .IsRequired()
                        .HasMaxLength(128);

                    // Pairing ValueGeneratedOnAdd with a database default means EF Core leaves the
                    // column out of an insert when the value is the CLR default, false, so the
                    // database default fills it.
                    b.Property<bool>("EnableCompatibilityMode")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    b.Property<int>("FirmwareVariant");

                    b.Property<string>("FirmwareVersion")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("HeadsCount");

                    b.Property<bool>("IsLegal")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    b.Property<bool>("IsUpdating");

                    b.Property<string>("MachineBrand")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<string>("MachineModel")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("MemoryAvailable");

                    b.Property<int>("MemorySize");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("NeedlesCount");

                    b.Property<string>("NetworkSSID")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<string>("OutputFolder")
                        .IsRequired();

                    // A nullable bool with a null default gives three states: no queued value,
                    // queued true, or queued false.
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

            // Describes the same columns Up creates, apart from the output-file-type columns,
            // which come from the owned-type block below.
            modelBuilder.Entity("ElmeTia.Model.Happy.HappyMachine", b =>
                {
                    b.Property<string>("ID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(128);

                    b.Property<int>("HeadsCount");

                    b.Property<string>("MachineModel")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("NeedlesCount");

                    b.Property<bool>("RotateDesign");

                    b.HasKey("ID");

                    b.ToTable("HappyMachines");
                });

            modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
                {
                    // The owned type has no key of its own; HappyMachineID-style shadow keys reuse
                    // the owner's ID, which is what lets it share the owner's row or table.
                    b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                        {
                            // BrotherMachine's owned type, like HappyMachine's, maps to the
                            // owner's own table, so its values live as extra columns in the same
                            // row.
                            b1.Property<string>("BrotherMachineID");

                            b1.Property<string>("Description");

                            b1.Property<string>("Extension");

                            b1.HasKey("BrotherMachineID");

                            // The same table name as the owner is what causes table splitting,
                            // where no separate table is created.
                            b1.ToTable("BrotherMachines");

                            b1.HasOne("ElmeTia.Model.Brother.BrotherMachine")
                                .WithOne("OutputFileType")
                                .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "BrotherMachineID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            // DeviceModel owns two values, and each maps to a separate table keyed by ECDeviceID,
            // which is also the foreign key to Devices.
            modelBuilder.Entity("ElmeTia.Model.DeviceModel", b =>
                {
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

                            // Every EmulationProfiles column except the key is required, so a
                            // profile row needs all four identifiers.
                            b1.ToTable("EmulationProfiles");

                            b1.HasOne("ElmeTia.Model.DeviceModel")
                                .WithOne("EmulationProfile")
                                .HasForeignKey("ElmeTia.Model.USBEmulationProfile", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                        {
                            b1.Property<string>("ECDeviceID");

                            b1.Property<string>("Description")
                                .IsRequired();

                            b1.Property<string>("Extension")
                                .IsRequired();

                            b1.HasKey("ECDeviceID");

                            // Unlike the inline output-file-type columns for the two machine
                            // tables, this table makes Description and Extension required.
                            b1.ToTable("OutputFileTypes");

                            // Cascade delete removes a device's OutputFileTypes row when the
                            // device row is deleted.
                            b1.HasOne("ElmeTia.Model.DeviceModel")
                                .WithOne("OutputFileType")
                                .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            // This block produces the OutputFileType_Extension and OutputFileType_Description
            // columns that Up adds to HappyMachines.
            modelBuilder.Entity("ElmeTia.Model.Happy.HappyMachine", b =>
                {
                    b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                        {
                            b1.Property<string>("HappyMachineID");

                            b1.Property<string>("Description");

                            b1.Property<string>("Extension");

                            b1.HasKey("HappyMachineID");

                            // Mapping the owned type to HappyMachines keeps it in the owner's row,
                            // so no separate table or foreign-key column is created.
                            b1.ToTable("HappyMachines");

                            // The one-to-one link uses HappyMachineID as both key and foreign key;
                            // because the values share the owner's row, deleting a machine removes
                            // them with it.
                            b1.HasOne("ElmeTia.Model.Happy.HappyMachine")
                                .WithOne("OutputFileType")
                                .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "HappyMachineID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
#pragma warning restore 612, 618
        }
    }
}
