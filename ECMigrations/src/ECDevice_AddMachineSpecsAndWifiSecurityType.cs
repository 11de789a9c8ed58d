/*
 * Adds four required columns to Devices (HeadsCount, MachineBrand, MachineModel and SecurityType)
 * and removes the same four on rollback. Up adds them in one order and Down drops them in that
 * same order. No column depends on another, so the order does not matter. BuildTargetModel lists
 * the resulting model: the Designs table, Devices with the new properties, and the two tables
 * owned by each device.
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
	[Migration("20200108102815_ECDevice_AddMachineSpecsAndWifiSecurityType")]
	public class ECDevice_AddMachineSpecsAndWifiSecurityType : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Integer counts and codes default to 0 for rows that already exist, because the
			// columns are non-nullable.
			migrationBuilder.AddColumn<Int32>(
				name: "HeadsCount",
				table: "Devices",
				nullable: false,
				defaultValue: 0);

			// Brand and model are non-nullable strings, so existing devices receive an empty
			// string rather than null. This keeps them consistent with the IsRequired settings in
			// the target model.
			migrationBuilder.AddColumn<String>(
				name: "MachineBrand",
				table: "Devices",
				nullable: false,
				defaultValue: "");

			migrationBuilder.AddColumn<String>(
				name: "MachineModel",
				table: "Devices",
				nullable: false,
				defaultValue: "");

			migrationBuilder.AddColumn<Int32>(
				name: "SecurityType",
				table: "Devices",
				nullable: false,
				defaultValue: 0);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Each DropColumn loses the stored values. Running Up again restores only the
			// defaults, 0 for the integers and an empty string for the text columns.
			migrationBuilder.DropColumn(
				name: "HeadsCount",
				table: "Devices");

			migrationBuilder.DropColumn(
				name: "MachineBrand",
				table: "Devices");

			migrationBuilder.DropColumn(
				name: "MachineModel",
				table: "Devices");

			migrationBuilder.DropColumn(
				name: "SecurityType",
				table: "Devices");
		}

		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			modelBuilder
				.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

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

				b.Property<String>("FirmwareVersion")
					.IsRequired();

				b.Property<Int32>("HeadsCount");

				b.Property<Boolean>("IsUpdating");

				// IsRequired matches nullable: false in Up, so saving a device with a null brand
				// or model fails at the NOT NULL column.
				b.Property<String>("MachineBrand")
					.IsRequired();

				b.Property<String>("MachineModel")
					.IsRequired();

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

				// SecurityType is stored as a plain integer column, and existing rows hold 0 after
				// Up.
				b.Property<Int32>("SecurityType");

				b.Property<Boolean>("SerialEnabled");

				b.Property<Double>("StorageUsed");

				b.Property<String>("Tag")
					.IsRequired()
					.HasMaxLength(128)
					.IsUnicode(true);

				b.HasKey("ID");

				b.ToTable("Devices");
			});

			// Owned types are configured in a separate Entity call on ECDevice. Each goes to its
			// own table, keyed by ECDeviceID and deleted along with its device.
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
