using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ElmeTia.Model.Database;

namespace ECMigrations.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251203041438_Rename_EC_Prefix_Removal")]
    public class Rename_EC_Prefix_Removal : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }


        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
            {
                b.Property<string>("ID")
                    .ValueGeneratedOnAdd()
                    .HasMaxLength(128);

                b.Property<string>("FirmwareVersion")
                    .IsRequired()
                    .HasMaxLength(128);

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

                b.Property<string>("NetworkSSID")
                    .IsRequired()
                    .HasMaxLength(32);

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

            modelBuilder.Entity("ElmeTia.Model.Brother.BrotherMachine", b =>
            {
                b.OwnsOne("ElmeTia.Model.OutputFileTypeData", "OutputFileType", b1 =>
                {
                    b1.Property<string>("BrotherMachineID");

                    b1.Property<string>("Description");

                    b1.Property<string>("Extension");

                    b1.HasKey("BrotherMachineID");

                    b1.ToTable("BrotherMachines");

                    b1.HasOne("ElmeTia.Model.Brother.BrotherMachine")
                        .WithOne("OutputFileType")
                        .HasForeignKey("ElmeTia.Model.OutputFileTypeData", "BrotherMachineID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
            });

            modelBuilder.Entity("ElmeTia.Model.DeviceModel", b =>
            {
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
        }
    }
}
