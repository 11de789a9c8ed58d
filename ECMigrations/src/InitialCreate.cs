/*
 * Builds the database schema of four tables and can remove it again. Up creates Designs on its
 * own, then Devices, then two tables that each hang off a device by its ID. Down drops them with
 * Devices last, so no table is dropped while another still references it. Migration tooling calls
 * Up when applying this step and Down when reverting it.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ECMigrations.Migrations
{
    public partial class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Designs has no foreign keys, so its place in the create and drop order does not
            // matter.
            migrationBuilder.CreateTable(
                name: "Designs",
                columns: table => new
                {
                    Name = table.Column<string>(nullable: false),
                    Contents = table.Column<byte[]>(nullable: true),
                    Size = table.Column<int>(nullable: false),
                    DateModified = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // A design's Name is its key, so two designs cannot share a name, and renaming
                    // one changes its key.
                    table.PrimaryKey("PK_Designs", x => x.Name);
                });

            // Devices must exist before EmulationProfiles and OutputFileTypes, since their foreign
            // keys point at its ID column.
            migrationBuilder.CreateTable(
                name: "Devices",
                columns: table => new
                {
                    ID = table.Column<string>(nullable: false),
                    OutputFolder = table.Column<string>(nullable: false),
                    NetworkSSID = table.Column<string>(maxLength: 32, nullable: false),
                    MemorySize = table.Column<int>(nullable: false),
                    StorageUsed = table.Column<double>(nullable: false),
                    RotateDesign = table.Column<bool>(nullable: false),
                    QueuedAutoDeletionEnabledValue = table.Column<bool>(nullable: true),
                    Tag = table.Column<string>(maxLength: 128, nullable: false),
                    IsUpdating = table.Column<bool>(nullable: false),
                    AutoDeletionOnPull = table.Column<bool>(nullable: false),
                    AutoDeletionEnabled = table.Column<bool>(nullable: false),
                    FirmwareVersion = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Devices", x => x.ID);
                });

            migrationBuilder.CreateTable(
                name: "EmulationProfiles",
                columns: table => new
                {
                    ECDeviceID = table.Column<string>(nullable: false),
                    ProductID = table.Column<string>(nullable: false),
                    VendorID = table.Column<string>(nullable: false),
                    ProductName = table.Column<string>(nullable: false),
                    Manufacturer = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // Using ECDeviceID as both the primary key and the foreign key allows at most
                    // one emulation profile per device.
                    table.PrimaryKey("PK_EmulationProfiles", x => x.ECDeviceID);
                    // Cascade means deleting a device row also deletes its emulation profile
                    // instead of failing on the reference.
                    table.ForeignKey(
                        name: "FK_EmulationProfiles_Devices_ECDeviceID",
                        column: x => x.ECDeviceID,
                        principalTable: "Devices",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "OutputFileTypes",
                columns: table => new
                {
                    ECDeviceID = table.Column<string>(nullable: false),
                    Description = table.Column<string>(nullable: false),
                    Extension = table.Column<string>(nullable: false),
                    Type = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // This has the same shape as EmulationProfiles: one output file type row per
                    // device, keyed by the device's ID and removed with the device through the
                    // cascade below.
                    table.PrimaryKey("PK_OutputFileTypes", x => x.ECDeviceID);
                    table.ForeignKey(
                        name: "FK_OutputFileTypes_Devices_ECDeviceID",
                        column: x => x.ECDeviceID,
                        principalTable: "Devices",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        /// <summary>
        /// Reverses Up by removing all four tables, which discards the data they hold.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Designs");

            migrationBuilder.DropTable(
                name: "EmulationProfiles");

            migrationBuilder.DropTable(
                name: "OutputFileTypes");

            // Devices is dropped last because EmulationProfiles and OutputFileTypes hold foreign
            // keys to it, and dropping it first would be rejected while those references exist.
            migrationBuilder.DropTable(
                name: "Devices");
        }
    }
}
