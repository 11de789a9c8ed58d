/*
 * Adds a BrotherMachines table when the migration is applied and drops it when reverted, with the
 * owned output-file-type data kept as two prefixed columns in each machine's own row.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ECMigrations.Migrations
{
    public partial class Add_BrotherMachines : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The OutputFileType_ columns are nullable because the model maps BrotherMachine's
            // OutputFileType into this same table with optional fields, unlike ECDevice, whose
            // required output-file-type fields live in a separate OutputFileTypes table.
            migrationBuilder.CreateTable(
                name: "BrotherMachines",
                columns: table => new
                {
                    ID = table.Column<string>(maxLength: 128, nullable: false),
                    FirmwareVersion = table.Column<string>(maxLength: 128, nullable: false),
                    HeadsCount = table.Column<int>(nullable: false),
                    NeedlesCount = table.Column<int>(nullable: false),
                    MachineBrand = table.Column<string>(maxLength: 128, nullable: false),
                    MachineModel = table.Column<string>(maxLength: 128, nullable: false),
                    OutputFileType_Description = table.Column<string>(nullable: true),
                    OutputFileType_Extension = table.Column<string>(nullable: true),
                    RotateDesign = table.Column<bool>(nullable: false),
                    MaxUploadSize = table.Column<int>(nullable: false),
                    MemoryAvailable = table.Column<int>(nullable: false),
                    MemorySize = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 128, nullable: false)
                },
                constraints: table =>
                {
                    // Keying on ID means each machine row needs a unique, non-null ID of at most
                    // 128 characters.
                    table.PrimaryKey("PK_BrotherMachines", x => x.ID);
                });
        }

        /// <summary>
        /// Dropping the table discards every stored machine, including its output-file-type
        /// columns, and nothing is copied elsewhere first.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BrotherMachines");
        }
    }
}
