using System.Collections.Generic;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;

namespace ElmeTia.Model.Database
{
    /// <summary>
    /// Stored designs, devices, machines and key values. The int results count the rows written.
    /// </summary>
    public interface IDatabase
    {
        string DatabaseFilePath { get; }

        int ClearDesignTable();

        int InsertDesign(DesignFileItem design);

        int RemoveDesign(DesignFileItem design);

        int InsertOrUpdateDevice(DeviceModel device);

        int InsertOrUpdateDevices(IEnumerable<DeviceModel> devices);

        /// <summary>
        /// Designs are read without their contents; GetDesignItem loads one with its contents.
        /// </summary>
        List<DesignFileItem> ReadDesignsWithoutContents();

        DesignFileItem GetDesignItem(string name);

        List<DeviceModel> ReadDevices();

        int RemoveDevice(DeviceModel device);

        int InsertOrUpdateBrotherMachine(BrotherMachine brotherMachine);

        List<BrotherMachine> ReadBrotherMachines();

        int RemoveBrotherMachine(BrotherMachine brotherMachine);

        int InsertOrUpdateHappyMachine(HappyMachine happyMachine);

        List<HappyMachine> ReadHappyMachines();

        int RemoveHappyMachine(HappyMachine happyMachine);

        KeyDbValues GetKeyValues();

        bool HasKeyValues();

        int AddKeyValues(KeyDbValues keyValues);
    }
}
