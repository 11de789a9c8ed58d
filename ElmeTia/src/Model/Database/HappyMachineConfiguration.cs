using ElmeTia.Model.Happy;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ElmeTia.Model.Database
{
	/// <summary>
	/// Provides Entity Framework with information on how to construct an HappyMachine table
	/// </summary>
	internal class HappyMachineConfiguration : IEntityTypeConfiguration<HappyMachine>
	{
		public void Configure(EntityTypeBuilder<HappyMachine> builder)
		{
			// Table and key
			builder.ToTable("HappyMachines");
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
			builder.Property(machine => machine.MachineModel).  // Example: "BE1200WX"
				HasMaxLength(128).
				IsRequired();

			// NeedlesCount - Do not change!
			builder.Property(machine => machine.NeedlesCount).
				IsRequired();

			// HeadsCount - Do not change!
			builder.Property(machine => machine.HeadsCount).
				IsRequired();

			// Output file type - Do not change!
			// This handles the file type being used on this machine when writing designs.
			// Otherwise, reading the machine back in by ID will not work in this process.
			builder.OwnsOne(machine => machine.OutputFileType);

			// Ignored by name string, which must match the property name exactly or model building
			// fails.
			builder.Ignore("IPAddress");
			builder.Ignore("NetworkStatus");
		}
	}
}
