/*
 * Entity Framework Core context contract with one DbSet per stored type. SaveChanges writes the
 * tracked changes, and Entry reaches an entity's tracking state.
 */
using System;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace ElmeTia.Model.Database
{
    /// <summary>
    /// The tables of the program's database file.
    /// </summary>
    public interface IDatabaseContext : IDisposable
    {
        string DatabaseFilePath { get; }

        DbSet<DesignFileItem> DesignFileItems { get; set; }

        DbSet<DeviceModel> Devices { get; set; }

        DbSet<KeyDbValues> KeyValues { get; set; }

        DbSet<BrotherMachine> BrotherMachines { get; set; }

        DbSet<HappyMachine> HappyMachines { get; set; }

        int SaveChanges();

        /// <summary>
        /// Matches DbContext.Entry in shape, so a DbContext subclass satisfies it.
        /// </summary>
        EntityEntry Entry(object entity);
    }
}
