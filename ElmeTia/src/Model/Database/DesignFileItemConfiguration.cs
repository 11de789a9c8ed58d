using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ElmeTia.Model.Database
{
	/// <summary>
	/// Provides Entity Framework with information on how to construct a Designs table
	/// </summary>
	internal class DesignFileItemConfiguration : IEntityTypeConfiguration<DesignFileItem>
	{
		public void Configure(EntityTypeBuilder<DesignFileItem> builder)
		{
			// Table and key
			builder.ToTable("Designs");
			// Name is the key, so two designs with the same name cannot both be stored.
			builder.HasKey(design => design.Name);
			// These calls add no length or required limits; they only map the columns explicitly.
			builder.Property(design => design.Contents);
			builder.Property(design => design.Size);
			builder.Property(design => design.DateModified);
			builder.Property(design => design.DateAdded);
			
		}
	}
}
