using ElmeTia.Model.Brother;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ElmeTia.Model.Database
{
	/// <summary>
	/// Provides Entity Framework with information on how to construct an BrotherMachine table
	/// </summary>
	internal class BrotherMachineConfiguration : IEntityTypeConfiguration<BrotherMachine>
	{
		public void Configure(EntityTypeBuilder<BrotherMachine> builder)
		{
			// Table and key
			builder.ToTable("BrotherMachines");
			// ID is the primary key, limited to 128 characters below.
			builder.HasKey(machine => machine.ID);

			// ID - Do not change!
			builder.Property(machine => machine.ID).
				HasMaxLength(128).
				IsRequired();

			// Name - Do not change!
			builder.Property(machine => machine.Name).
				HasMaxLength(128).
				IsRequired();

			// RotateDesign - Do not change!
			builder.Property(machine => machine.RotateDesign).
				IsRequired();

			// MachineModel - Do not change!
			builder.Property(machine => machine.MachineModel).  // Example: "PR-895"
				HasMaxLength(128).
				IsRequired();

			// HeadsCount - Do not change!
			builder.Property(machine => machine.HeadsCount).
				IsRequired();

			// NeedlesCount - Do not change!
			builder.Property(machine => machine.NeedlesCount).
				IsRequired();

			// MachineBrand - Do not change!
			builder.Property(machine => machine.MachineBrand).	// Example: Brother
				HasMaxLength(128).
				IsRequired();

			// MemorySize - Do not change!
			builder.Property(machine => machine.MemorySize).	// Example: 32MB
				IsRequired();

			// MemoryAvailable - Do not change!
			builder.Property(machine => machine.MemoryAvailable).	// Example: 30MB
				IsRequired();

			// MaxUploadSize - Do not change!
			builder.Property(machine => machine.MaxUploadSize).
				IsRequired();

			// FirmwareVersion - Do not change!
			builder.Property(machine => machine.FirmwareVersion). // Example: Version 4.69.61748
				HasMaxLength(128).
				IsRequired();

			// Output file type - Do not change!
			// This handles the file type being used on this machine when writing designs.
			// Otherwise, reading the machine back in by ID will not work in this process.
			builder.OwnsOne(machine => machine.OutputFileType);

			// Ignored by name string, which must match each property name exactly. These values
			// are never persisted.
			builder.Ignore("IPAddress");
			builder.Ignore("NetworkStatus");
			// StorageUsed is excluded here as well, unlike the Happy table.
			builder.Ignore("StorageUsed");
		}
	}
}
