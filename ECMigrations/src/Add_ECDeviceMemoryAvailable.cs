/*
 * Adds a required integer MemoryAvailable column to the Devices table and removes it again on
 * rollback, as one step in the EF Core migration chain for DatabaseContext. The migrator calls Up
 * to apply the step and Down to undo it. BuildTargetModel records the whole entity model as it
 * stands once Up has run: the Designs table, the Devices table and the two tables each device
 * owns.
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
	[Migration("20191002232135_Add_ECDeviceMemoryAvailable")]
	public class Add_ECDeviceMemoryAvailable : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// The column is non-nullable, so rows already in Devices need a value, and the default
			// of 0 supplies it.
			migrationBuilder.AddColumn<Int32>(
				name: "MemoryAvailable",
				table: "Devices",
				nullable: false,
				defaultValue: 0);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Dropping the column discards every stored MemoryAvailable value; running Up again
			// restores only the default 0.
			migrationBuilder.DropColumn(
				name: "MemoryAvailable",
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

				b.Property<String>("NetworkSSID")
					.IsRequired()
					.HasMaxLength(32)
					.IsUnicode(true);

				b.Property<String>("OutputFolder")
					.IsRequired();

				// Nullable flag whose database default is null; because a default is configured,
				// EF leaves it out of an INSERT when the property holds null, and the column
				// default applies.
				b.Property<Boolean?>("QueuedAutoDeletionEnabledValue")
					.ValueGeneratedOnAdd()
					.HasDefaultValue(null);

				b.Property<Boolean>("RotateDesign");

				b.Property<Double>("StorageUsed");

				b.Property<String>("Tag")
					.IsRequired()
					.HasMaxLength(128)
					.IsUnicode(true);

				b.HasKey("ID");

				b.ToTable("Devices");
			});

			// A second Entity call on the same type adds to the configuration above rather than
			// replacing it. Here it maps two owned objects to their own tables, each keyed by the
			// device ID and removed with the device through the cascade rule.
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
