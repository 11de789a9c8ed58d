/*
 * Describes the whole EF Core model of DatabaseContext with entities and owned types named by
 * string, which the migrations tooling compares against the current model when it adds a
 * migration. The first pass declares five entities and their tables. The later passes attach
 * OutputFileTypeData and USBEmulationProfile as owned types. On both machine entities the output
 * file type shares the owner's table. On DeviceModel both owned types get their own tables, keyed
 * by the device ID with cascade delete.
 */
using System;
using ElmeTia.Model.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ECMigrations.Migrations
{
	/// <summary>
	/// Binds this snapshot to DatabaseContext, so the tooling picks it for that context.
	/// </summary>
	[DbContext(typeof(DatabaseContext))]
	internal class ECDatabaseContextModelSnapshot : ModelSnapshot
	{
		protected override void BuildModel(ModelBuilder modelBuilder)
		{
			modelBuilder
				.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

			modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
			{
				// The string key is capped at 128 characters. Other rows point to this value as
				// their key.
				b.Property<string>("ID")
					.ValueGeneratedOnAdd()
					.HasMaxLength(128);

				b.Property<string>("FirmwareVersion")
					.IsRequired()
					.HasMaxLength(128);

				// Int and bool properties carry no IsRequired because value types already map to
				// non-nullable columns.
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

			// Neither string here has a max length, so the provider uses its unbounded string
			// column type.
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

				// Without IsRequired, Contents is a nullable column. Size is stored separately,
				// and this mapping doesn't tie it to the length of Contents.
				b.Property<byte[]>("Contents");

				b.Property<DateTime>("DateAdded");

				b.Property<DateTime>("DateModified");

				b.Property<int>("Size");

				b.HasKey("Name");

				b.ToTable("Designs");
			});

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

				// The database default of false applies on insert when EF sends no value. False is
				// also the CLR default, so an unset flag and an explicit false give the same row.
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

				// At 32 characters, this column is narrower than the 128 used by the other bounded
				// strings.
				b.Property<string>("NetworkSSID")
					.IsRequired()
					.HasMaxLength(32);

				b.Property<string>("OutputFolder")
					.IsRequired();

				// A nullable column whose default is null, so a new row stores no value here until
				// one is set.
				b.Property<bool?>("QueuedAutoDeletionEnabledValue")
					.ValueGeneratedOnAdd()
					.HasDefaultValue(null);

				b.Property<bool>("RotateDesign");

				b.Property<int>("SecurityType");

				b.Property<bool>("SerialEnabled");

				// Stored as a floating-point value, while the memory fields are integers.
				b.Property<double>("StorageUsed");

				b.HasKey("ID");

				b.ToTable("Devices");
			});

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

			// Calling Entity again for the same type extends the entity declared above. It adds
			// the owned type without redefining the columns.
			modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
			{
				// Mapped to BrotherMachines, the owner's own table, so Description and Extension
				// become columns of that table. BrotherMachineID is the owner's ID. Unlike the
				// Devices copy, these strings are optional.
				b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
				{
					b1.Property<string>("BrotherMachineID");

					b1.Property<string>("Description");

					b1.Property<string>("Extension");

					b1.HasKey("BrotherMachineID");

					b1.ToTable("BrotherMachines");

					// A one-to-one link back to the owner. Cascade delete removes the owned values
					// together with the machine.
					b1.HasOne("ElmeTia.Model.Brother.BrotherMachine")
						.WithOne("OutputFileType")
						.HasForeignKey("ElmeTia.Model.OutputFileTypeData", "BrotherMachineID")
						.OnDelete(DeleteBehavior.Cascade);
				});
			});

			modelBuilder.Entity("ElmeTia.Model.DeviceModel", b =>
			{
				// Goes to its own EmulationProfiles table. Here ECDeviceID is both the key and the
				// foreign key to the device's ID, so each device has at most one profile.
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

					b1.HasOne("ElmeTia.Model.DeviceModel")
						.WithOne("EmulationProfile")
						.HasForeignKey("ElmeTia.Model.USBEmulationProfile", "ECDeviceID")
						.OnDelete(DeleteBehavior.Cascade);
				});

				// The same owned type as on the machines, but here it gets a separate
				// OutputFileTypes table, and both strings are required.
				b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
				{
					b1.Property<string>("ECDeviceID");

					b1.Property<string>("Description")
						.IsRequired();

					b1.Property<string>("Extension")
						.IsRequired();

					b1.HasKey("ECDeviceID");

					b1.ToTable("OutputFileTypes");

					b1.HasOne("ElmeTia.Model.DeviceModel")
						.WithOne("OutputFileType")
						.HasForeignKey("ElmeTia.Model.OutputFileTypeData", "ECDeviceID")
						.OnDelete(DeleteBehavior.Cascade);
				});
			});

			// Follows the BrotherMachine mapping: the output file type is stored as optional
			// columns in HappyMachines, keyed by HappyMachineID.
			modelBuilder.Entity("ElmeTia.Model.Happy.HappyMachine", b =>
			{
				b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
				{
					b1.Property<string>("HappyMachineID");

					b1.Property<string>("Description");

					b1.Property<string>("Extension");

					b1.HasKey("HappyMachineID");

					b1.ToTable("HappyMachines");

					b1.HasOne("ElmeTia.Model.Happy.HappyMachine")
						.WithOne("OutputFileType")
						.HasForeignKey("ElmeTia.Model.OutputFileTypeData", "HappyMachineID")
						.OnDelete(DeleteBehavior.Cascade);
				});
			});
		}
	}
}
