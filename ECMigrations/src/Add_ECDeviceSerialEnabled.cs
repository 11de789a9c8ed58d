/*
 * Adds a required boolean SerialEnabled column to Devices and drops it on rollback. Up and Down
 * run in opposite directions under the EF Core migrator. BuildTargetModel gives the whole model
 * after Up, which matches the MemoryAvailable step's model except for the new SerialEnabled
 * property.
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
	[Migration("20191015002054_Add_ECDeviceSerialEnabled")]
	public class Add_ECDeviceSerialEnabled : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Existing devices receive true rather than false. The target model declares no
			// default for this property, so rows that EF inserts later carry whatever value the
			// entity holds.
			migrationBuilder.AddColumn<Boolean>(
				name: "SerialEnabled",
				table: "Devices",
				nullable: false,
				defaultValue: true);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Every stored SerialEnabled value is lost here; a later Up sets all existing rows
			// back to true.
			migrationBuilder.DropColumn(
				name: "SerialEnabled",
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

				b.Property<Boolean>("IsUpdating");

				b.Property<Int32>("MemoryAvailable");

				b.Property<Int32>("MemorySize");

				// NetworkSSID is limited to 32 characters and stored as Unicode, while Tag below
				// allows 128.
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

			modelBuilder.Entity("EmbroideryConnectHub.Model.ECDevice", b =>
			{
				// OutputFileTypeData lives in OutputFileTypes, with ECDeviceID as both the primary
				// and the foreign key, which makes the link one-to-one. The cascade rule removes
				// the row when its device is deleted.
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

				// The emulation profile follows the same pattern in EmulationProfiles: one row per
				// device, keyed by the device ID and deleted with it.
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
