/*
 * Wraps one IDatabaseContext and exposes add, read, update and remove calls for designs, devices,
 * the two machine kinds and the single key-storage row. Every use of the shared context happens
 * inside a lock on dbContextLock, because the same DbContext instance is reached from several
 * threads and EF Core contexts are not thread-safe. Writes stage changes on the context and then
 * call SaveChanges. The number of entries SaveChanges writes is returned to the caller. Upserts go
 * through private WithoutWrite helpers that stage an insert or an in-place update, so several can
 * be staged before one save.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElmeTia.Model.Database
{
    public class Database : IDatabase
    {
        /// <summary>
        /// The single context shared by every method; it is only touched while dbContextLock is
        /// held.
        /// </summary>
        private readonly IDatabaseContext dbContext;

        public string DatabaseFilePath => dbContext.DatabaseFilePath;
        /// <summary>
        /// Guards every use of dbContext; each public method takes it for its own reads, staging
        /// and SaveChanges.
        /// </summary>
        private readonly object dbContextLock = new();

        public Database(IDatabaseContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public int ClearDesignTable()
        {
            lock(dbContextLock)
            {
                // Loads every design row into tracking and marks it deleted; SaveChanges then
                // returns the count, e.g. 5 rows gives 5, and an empty table gives 0.
                dbContext.DesignFileItems.RemoveRange(dbContext.DesignFileItems);
                return dbContext.SaveChanges();
            }
        }

        public int InsertDesign(DesignFileItem design)
        {
            lock (dbContextLock)
            {
                dbContext.DesignFileItems.Add(design);
                return dbContext.SaveChanges();
            }
        }

        public int RemoveDesign(DesignFileItem design)
        {
            lock (dbContextLock)
            {
                dbContext.DesignFileItems.Remove(design);
                return dbContext.SaveChanges();
            }
        }

        public int InsertOrUpdateDevice(DeviceModel device)
        {
            // The helper takes and releases the lock itself, and SaveChanges runs under a second
            // lock, so changes staged by another thread in between are saved by this call too and
            // counted in its result.
            InsertOrUpdateDeviceWithoutWrite(device);

            lock(dbContextLock)
            {
                return dbContext.SaveChanges();
            }
        }

        public int InsertOrUpdateDevices(IEnumerable<DeviceModel> devices)
        {
            // All devices are staged first and written by one SaveChanges, so the result is the
            // total written for the whole batch; an empty sequence stages nothing.
            foreach(var device in devices)
            {
                InsertOrUpdateDeviceWithoutWrite(device);
            }

            lock (dbContextLock)
            {
                return dbContext.SaveChanges();
            }
        }

        // This query could run unsynchronized on another thread.
        // Hence, make a copy.
        public List<DesignFileItem> ReadDesignsWithoutContents()
        {
            lock(dbContextLock)
            {
                // Projecting to the four metadata columns keeps the design contents out of the SQL
                // query, and the instances built from those values are not the tracked entities.
                var query = dbContext.DesignFileItems.Select(design => new { design.Name, design.Size, design.DateModified, design.DateAdded })
                    .Select(fetchedDesign => new DesignFileItem(fetchedDesign.Name, fetchedDesign.Size, fetchedDesign.DateModified, fetchedDesign.DateAdded));
                return query.ToList();
            }
        }

        public DesignFileItem GetDesignItem(string name)
        {
            lock (dbContextLock)
            {
                // Returns null when no design has that name; otherwise the result is the tracked
                // entity, so it can be passed straight to RemoveDesign.
                return dbContext.DesignFileItems.FirstOrDefault(item => item.Name == name);
            }
        }

        public List<DeviceModel> ReadDevices()
        {
            List<DeviceModel> devices = new();
            lock(dbContextLock)
            {
                foreach(var device in dbContext.Devices)
                {
                    // Online state is not persisted, so each loaded device starts out offline;
                    // this is set on the tracked instances, and the list holds those same
                    // instances.
                    device.SetOffline();

                    devices.Add(device);
                }
            }

            return devices;
        }

        public int RemoveDevice(DeviceModel device)
        {
            lock (dbContextLock)
            {
                // Find returns the instance the context already tracks, or loads it by key, so the
                // caller's object need not be the tracked one to be removed.
                DeviceModel deviceToRemove = dbContext.Devices.Find(device.ID);
                dbContext.Devices.Remove(deviceToRemove);
                return dbContext.SaveChanges();
            }
        }

        public int InsertOrUpdateBrotherMachine(BrotherMachine brotherMachine)
        {
            InsertOrUpdateBrotherMachineWithoutWrite(brotherMachine);

            lock (dbContextLock)
            {
                return dbContext.SaveChanges();
            }
        }

        public List<BrotherMachine> ReadBrotherMachines()
        {
            lock (dbContextLock)
            {
                return dbContext.BrotherMachines.ToList();
            }
        }
        public int RemoveBrotherMachine(BrotherMachine brotherMachine)
        {
            lock (dbContextLock)
            {
                // Same lookup by ID as in RemoveDevice, so any object carrying the right ID can be
                // used to remove the tracked machine.
                BrotherMachine brotherMachineToRemove = dbContext.BrotherMachines.Find(brotherMachine.ID);
                dbContext.BrotherMachines.Remove(brotherMachineToRemove);
                return dbContext.SaveChanges();
            }
        }

        public int InsertOrUpdateHappyMachine(HappyMachine happyMachine)
        {
            InsertOrUpdateHappyMachineWithoutWrite(happyMachine);

            lock (dbContextLock)
            {
                return dbContext.SaveChanges();
            }
        }

        public List<HappyMachine> ReadHappyMachines()
        {
            lock (dbContextLock)
            {
                return dbContext.HappyMachines.ToList();
            }
        }

        public int RemoveHappyMachine(HappyMachine happyMachine)
        {
            lock (dbContextLock)
            {
                // Same lookup by ID as in RemoveDevice.
                HappyMachine happyMachineToRemove = dbContext.HappyMachines.Find(happyMachine.ID);
                dbContext.HappyMachines.Remove(happyMachineToRemove);
                return dbContext.SaveChanges();
            }
        }


        // Ensure that the database only has one KeyDbValues instance
        public KeyDbValues GetKeyValues()
        {
            lock (dbContextLock)
            {
                // First throws InvalidOperationException when the table is empty, so callers
                // should check HasKeyValues beforehand.
                return dbContext.KeyValues.First();
            }
        }
        public bool HasKeyValues()
        {
            lock (dbContextLock)
            {
                return dbContext.KeyValues.Any();
            }
        }

        public int AddKeyValues(KeyDbValues keyValues)
        {
            lock (dbContextLock)
            {
                // The check and the Add run under the same lock, so two concurrent calls cannot
                // both see an empty table and each add a row.
                if (dbContext.KeyValues.Any())
                {
                    throw new InvalidOperationException("KeyStorage already exists. Database only allows one KeyStorage entry.");
                }

                dbContext.KeyValues.Add(keyValues);
                return dbContext.SaveChanges();
            }
        }


        //Private functions
        private void InsertOrUpdateDeviceWithoutWrite(DeviceModel device)
        {
            // Null is rejected before any lock or tracking, so nothing is staged.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            lock (dbContextLock)
            {
                // Find looks among the tracked entities first and then queries by ID; its result
                // decides between update and insert.
                var existingDevice = dbContext.Devices.Find(device.ID);

                if (existingDevice != null)
                {
                    // SetValues copies only scalar property values onto the tracked device, so the
                    // two owned objects, kept in their own tables, are copied separately below.
                    dbContext.Entry(existingDevice).CurrentValues.SetValues(device);
                    dbContext.Entry(existingDevice.EmulationProfile).CurrentValues.SetValues(device.EmulationProfile);
                    dbContext.Entry(existingDevice.OutputFileType).CurrentValues.SetValues(device.OutputFileType);
                }
                else
                {
                    // A new device is added together with its owned emulation profile and output
                    // file type, which EF stores in their own tables.
                    dbContext.Devices.Add(device);
                }
            }
        }

        private void InsertOrUpdateBrotherMachineWithoutWrite(BrotherMachine brotherMachine)
        {
            if (brotherMachine == null)
            {
                throw new ArgumentNullException(nameof(brotherMachine));
            }

            lock (dbContextLock)
            {
                // Same upsert as for devices; only the owned OutputFileType needs a separate copy
                // here.
                var existingMachine = dbContext.BrotherMachines.Find(brotherMachine.ID);

                if (existingMachine != null)
                {
                    dbContext.Entry(existingMachine).CurrentValues.SetValues(brotherMachine);
                    dbContext.Entry(existingMachine.OutputFileType).CurrentValues.SetValues(brotherMachine.OutputFileType);
                }
                else
                {
                    dbContext.BrotherMachines.Add(brotherMachine);
                }
            }
        }

        private void InsertOrUpdateHappyMachineWithoutWrite(HappyMachine happyMachine)
        {
            if (happyMachine == null)
            {
                throw new ArgumentNullException(nameof(happyMachine));
            }

            lock (dbContextLock)
            {
                // Same upsert pattern as for Brother machines.
                var existingMachine = dbContext.HappyMachines.Find(happyMachine.ID);

                if (existingMachine != null)
                {
                    dbContext.Entry(existingMachine).CurrentValues.SetValues(happyMachine);
                    dbContext.Entry(existingMachine.OutputFileType).CurrentValues.SetValues(happyMachine.OutputFileType);
                }
                else
                {
                    dbContext.HappyMachines.Add(happyMachine);
                }
            }
        }
    }
}
