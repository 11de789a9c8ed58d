using System;
using ElmeTia.Model.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ECMigrations.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20200117035411_ECDevice_RenameTagToName")]
    public class ECDevice_RenameTagToName : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "Tag",
                table: "Devices",
                newName: "Name");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "Devices",
                newName: "Tag");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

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

                    b.Property<byte[]>("Contents");

                    b.Property<DateTime>("DateModified");

                    b.Property<int>("Size");

                    b.HasKey("Name");

                    b.ToTable("Designs");
                });

            modelBuilder.Entity("ElmeTia.Model.ECDevice", b =>
                {
                    b.Property<string>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AutoDeletionEnabled");

                    b.Property<bool>("AutoDeletionOnPull");

                    b.Property<string>("BasicAuthPassword")
                        .IsRequired();

                    b.Property<string>("FirmwareVersion")
                        .IsRequired();

                    b.Property<int>("HeadsCount");

                    b.Property<bool>("IsUpdating");

                    b.Property<string>("MachineBrand")
                        .IsRequired();

                    b.Property<string>("MachineModel")
                        .IsRequired();

                    b.Property<int>("MemoryAvailable");

                    b.Property<int>("MemorySize");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128)
                        .IsUnicode(true);

                    b.Property<string>("NetworkSSID")
                        .IsRequired()
                        .HasMaxLength(32)
                        .IsUnicode(true);

                    b.Property<string>("OutputFolder")
                        .IsRequired();

                    b.Property<bool?>("QueuedAutoDeletionEnabledValue")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(null);

                    b.Property<bool>("RotateDesign");

                    b.Property<int>("SecurityType");

                    b.Property<bool>("SerialEnabled");

                    b.Property<double>("StorageUsed");

                    b.HasKey("ID");

                    b.ToTable("Devices");
                });

            modelBuilder.Entity("ElmeTia.Model.ECDevice", b =>
                {
                    b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                        {
                            b1.Property<string>("ECDeviceID");

                            b1.Property<string>("Description")
                                .IsRequired();

                            b1.Property<string>("Extension")
                                .IsRequired();

                            b1.Property<int>("Type");

                            b1.HasKey("ECDeviceID");

                            b1.ToTable("OutputFileTypes");

                            b1.HasOne("ElmeTia.Model.ECDevice")
                                .WithOne("OutputFileType")
                                .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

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

                            b1.HasOne("ElmeTia.Model.ECDevice")
                                .WithOne("EmulationProfile")
                                .HasForeignKey("ElmeTia.Model.USBEmulationProfile", "ECDeviceID")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
#pragma warning restore 612, 618
        }
    }
}
