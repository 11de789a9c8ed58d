/*
 * Adds a required integer NeedlesCount column to Devices in Up and drops it in Down; the other
 * part of this partial class holds its attributes and target model.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ECMigrations.Migrations
{
    /// <inheritdoc />
    public partial class ECDevice_AddNeedlesCount : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 1.
            migrationBuilder.AddColumn<int>(
                name: "NeedlesCount",
                table: "Devices",
                nullable: false,
                defaultValue: 1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "NeedlesCount",
                table: "Devices");
        }
    }
}
