/*
 * Adds a required BasicAuthPassword string column to Devices and creates a KeyStorage table that
 * pairs a container name with an SSH public key; Down removes both. BuildTargetModel records the
 * model after Up. That model now includes a KeyDbValues entity mapped to KeyStorage, alongside
 * Designs, Devices and the two per-device owned tables.
 */
namespace ECMigrations.Migrations
{
	using System;
	using ElmeTia.Model.Database;
	using Microsoft.EntityFrameworkCore;
	using Microsoft.EntityFrameworkCore.Infrastructure;
	using Microsoft.EntityFrameworkCore.Metadata;
	using Microsoft.EntityFrameworkCore.Migrations;

	[DbContext(typeof(DatabaseContext))]
	[Migration("20191127010818_NewTable_KeyValues__ECDevice_AddBasicAuthPassword")]
	public class NewTable_KeyValues__ECDevice_AddBasicAuthPassword : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Existing devices get an empty string as their password, since the column cannot be
			// null.
			migrationBuilder.AddColumn<String>(
				name: "BasicAuthPassword",
				table: "Devices",
				nullable: false,
				defaultValue: "");

			// KeyStorage has no foreign key to any other table, so it is created and dropped
			// independently of Devices.
			migrationBuilder.CreateTable(
				name: "KeyStorage",
				columns: table => new
				{
					ContainerName = table.Column<String>(nullable: false),
					SSHPublicKey = table.Column<String>(nullable: false)
				},
				constraints: table =>
				{
					// ContainerName is the primary key, so at most one public key is stored per
					// container name, and inserting a second row with the same name fails.
					table.PrimaryKey("PK_KeyStorage", x => x.ContainerName);
				});
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Down reverses Up in the opposite order. Dropping the table deletes every stored key,
			// and dropping the column deletes every stored password.
			migrationBuilder.DropTable(
				name: "KeyStorage");

			migrationBuilder.DropColumn(
				name: "BasicAuthPassword",
				table: "Devices");
		}

		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			modelBuilder
				.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

			// This entity mirrors the CreateTable call in Up: a string key ContainerName and a
			// required SSHPublicKey.
			modelBuilder.Entity("EmbroideryConnectHub.Model.Database.KeyDbValues", b =>
			{
				b.Property<String>("ContainerName")
					.ValueGeneratedOnAdd();

				b.Property<String>("SSHPublicKey")
					.IsRequired();

				b.HasKey("ContainerName");

				b.ToTable("KeyStorage");
			});

			modelBuilder.Entity("EmbroideryConnectHub.Model.DesignFileItem", b =>
			{
				b.Property<String>("Name")
					.ValueGeneratedOnAdd();

				b.Property<Byte[]>("Contents");

				b.Property<DateTime>("DateModified");

				b.Property<Int32>("Size");

				b.HasKey("Name");

				b.ToTable("Designs");
			});

			modelBuilder.Entity("EmbroideryConnectHub.Model.ECDevice", b =>
			{
				b.Property<String>("ID")
					.ValueGeneratedOnAdd();

				b.Property<Boolean>("AutoDeletionEnabled");

				b.Property<Boolean>("AutoDeletionOnPull");

				// Marked required to match nullable: false in Up, so a device saved with a null
				// password fails at the NOT NULL column.
				b.Property<String>("BasicAuthPassword")
					.IsRequired();

				b.Property<String>("FirmwareVersion")
					.IsRequired();

				b.Property<Boolean>("IsUpdating");

				b.Property<Int32>("MemoryAvailable");

				b.Property<Int32>("MemorySize");

				b.Property<String>("NetworkSSID")
					.IsRequired()
					.HasMaxLength(32)
					.IsUnicode(true);

				b.Property<String>("OutputFolder")
					.IsRequired();

				b.Property<Boolean?>("QueuedAutoDeletionEnabledValue")
					.ValueGeneratedOnAdd()
					.HasDefaultValue(null);

				b.Property<Boolean>("RotateDesign");

				b.Property<Boolean>("SerialEnabled");

				b.Property<Double>("StorageUsed");

				b.Property<String>("Tag")
					.IsRequired()
					.HasMaxLength(128)
					.IsUnicode(true);

				b.HasKey("ID");

				b.ToTable("Devices");
			});

			// The owned OutputFileType and EmulationProfile objects each map to their own table,
			// with ECDeviceID as both key and foreign key. A cascade delete removes them with
			// their device.
			modelBuilder.Entity("EmbroideryConnectHub.Model.ECDevice", b =>
			{
				b.OwnsOne("EmbroideryConnectHub.Model.OutputFileTypeData", "OutputFileType", b1 =>
				{
					b1.Property<String>("ECDeviceID");

					b1.Property<String>("Description")
						.IsRequired();

					b1.Property<String>("Extension")
						.IsRequired();

					b1.Property<Int32>("Type");

					b1.HasKey("ECDeviceID");

					b1.ToTable("OutputFileTypes");

					b1.HasOne("EmbroideryConnectHub.Model.ECDevice")
						.WithOne("OutputFileType")
						.HasForeignKey("EmbroideryConnectHub.Model.OutputFileTypeData", "ECDeviceID")
						.OnDelete(DeleteBehavior.Cascade);
				});

				b.OwnsOne("EmbroideryConnectHub.Model.USBEmulationProfile", "EmulationProfile", b1 =>
				{
					b1.Property<String>("ECDeviceID");

					b1.Property<String>("Manufacturer")
						.IsRequired();

					b1.Property<String>("ProductID")
						.IsRequired();

					b1.Property<String>("ProductName")
						.IsRequired();

					b1.Property<String>("VendorID")
						.IsRequired();

					b1.HasKey("ECDeviceID");

					b1.ToTable("EmulationProfiles");

					b1.HasOne("EmbroideryConnectHub.Model.ECDevice")
						.WithOne("EmulationProfile")
						.HasForeignKey("EmbroideryConnectHub.Model.USBEmulationProfile", "ECDeviceID")
						.OnDelete(DeleteBehavior.Cascade);
				});
			});
		}
	}
}
