/*
 * IDatabase implementation that persists nothing and keeps only one in-memory key-storage entry.
 * Every other call returns fixed success counts, empty lists or null, and Dispose does nothing.
 */
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using System.Collections.Generic;
using System.Linq;

namespace ElmeTia.Model.Database
{
    public class NullDatabase : IDatabase
    {
        /// <summary>
        /// Held only in memory; it starts null, so HasKeyValues is false until AddKeyValues is
        /// called.
        /// </summary>
        private KeyDbValues keyValues = null;

        public string DatabaseFilePath => null;
        public void Dispose() { }

        public int InsertDesign(DesignFileItem design) { return 1; }
        public int RemoveDesign(DesignFileItem design) { return 1; }
        public List<DesignFileItem> ReadDesignsWithoutContents() { return new List<DesignFileItem>(); }
        /// <summary>
        /// Reports zero rows cleared, since no designs are ever held.
        /// </summary>
        public int ClearDesignTable() => 0;
        public int InsertOrUpdateDevices(IEnumerable<DeviceModel> devices) => devices.Count(); // Two outcomes : return 0 if nothing works, return 1 or more if a device or more are updated
        public int InsertOrUpdateDevice(DeviceModel device) => 1; // Two outcomes : return 0 if nothing works, return 1 if the device is created or updated
        public List<DeviceModel> ReadDevices() { return new List<DeviceModel>(); }
        public DesignFileItem GetDesignItem(string name) { return null; }
        public int RemoveDevice(DeviceModel device) { return 1; }

        public int InsertOrUpdateBrotherMachine(BrotherMachine brotherMachine) => 1;
        public List<BrotherMachine> ReadBrotherMachines() { return new List<BrotherMachine>(); }

        public int InsertOrUpdateHappyMachine(HappyMachine happyMachine) => 1;
        public List<HappyMachine> ReadHappyMachines() { return new List<HappyMachine>(); }

        public bool HasKeyValues() => keyValues != null;
        public KeyDbValues GetKeyValues() => keyValues;
        public int AddKeyValues(KeyDbValues keyValues)
        {
            // Unlike Database.AddKeyValues, a second call replaces the stored entry instead of
            // throwing.
            this.keyValues = keyValues;
            return 1;
        }

        public int RemoveBrotherMachine(BrotherMachine brotherMachine) => 1;

        public int RemoveHappyMachine(HappyMachine happyMachine) => 1;
    }
}
