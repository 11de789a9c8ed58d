/*
 * Removes the Type column from OutputFileTypes by rebuilding the table. Up creates a replacement
 * holding only the key, Description and Extension, copies those three columns across with raw SQL,
 * drops the old table and renames the replacement into place. The order matters, since the copy
 * needs both tables and the rename needs the old name to be free. Down restores a Type column but
 * not its former values. BuildTargetModel describes the model after Up, where the owned output
 * file type has no Type property.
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
    /// Binds the migration to DatabaseContext and gives the ID that places it in the migration
    /// order.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20201009004118_Remove_OutputFileTypeData_Type")]
    public class Remove_OutputFileTypeData_Type : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All three columns are non-nullable, matching the required properties in the model
            // below, so the copy fails if an existing row holds a null in any of them.
            migrationBuilder.CreateTable(
                name: "OutputFileTypes_temp_new",
                columns: table => new
                {
                    ECDeviceID = table.Column<string>(nullable: false),
                    Description = table.Column<string>(nullable: false),
                    Extension = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The constraint names use the final table name rather than the temporary one,
                    // so they are correct once the table is renamed. The foreign key deletes a row
                    // together with its device.
                    table.PrimaryKey("PK_OutputFileTypes", x => x.ECDeviceID);
                    table.ForeignKey(
                        name: "FK_OutputFileTypes_Devices_ECDeviceID",
                        column: x => x.ECDeviceID,
                        principalTable: "Devices",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Copies every row but lists only the kept columns, so a row holding a device ID,
            // description, extension and Type value arrives with just the first three. Passing
            // false for suppressTransaction keeps the statement inside the migration's
            // transaction.
            migrationBuilder.Sql("INSERT INTO OutputFileTypes_temp_new (ECDeviceID, Description, Extension) SELECT ECDeviceID, Description, Extension FROM OutputFileTypes", suppressTransaction: false);

            // Dropping the old table only after the copy keeps the data; swapping these steps
            // would lose every row.
            migrationBuilder.DropTable(
                name: "OutputFileTypes");

            // This must follow the drop, since the old name has to be free before the replacement
            // can take it.
            migrationBuilder.RenameTable(
                name: "OutputFileTypes_temp_new",
                newName: "OutputFileTypes");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores Type as a non-nullable int without rebuilding the table. Every row gets 0,
            // since the values Up discarded cannot be recovered.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "OutputFileTypes",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Describes the whole model as it stands after Up, including the Devices, KeyStorage and
        /// Designs entities that this migration leaves untouched. It has to agree with the schema
        /// at that point.
        /// </summary>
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

                    b.Property<bool>("EnableCompatibilityMode")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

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

            modelBuilder.Entity("ElmeTia.Model.ECDevice", b =>
                {
                    // Here OutputFileTypeData maps only its key, Description and Extension,
                    // matching the rebuilt table. The key doubles as a foreign key to Devices.ID,
                    // which allows at most one row per device.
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

                    // EmulationProfile follows the same one-row-per-device, cascade-on-delete
                    // layout, but this migration does not change it.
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
