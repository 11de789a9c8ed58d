/*
 * Design-time sample data for the device designs view. It holds one named test device and a file
 * list containing a folder and two design files. FileType builds the type label from the name's
 * extension plus a localised word, or uses a localised folder label for directories.
 */
using System;
using System.Collections.Generic;
using ElmeTia.Model;
using DraneZa;
using System.IO;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeManageDeviceDesignsViewModel : DesignTimeViewModel
    {
        public DesignTimeManageDesignsDeviceViewModel Device { get; }

        public DesignTimeManageDeviceDesignsViewModel()
        {
            Device = new DesignTimeManageDesignsDeviceViewModel(new DeviceModel("002045-001")
            {
                Name = "Test Device"
            });
        }

        /// <summary>
        /// Wraps a DeviceModel and exposes only its ID and name, alongside a fixed list of three
        /// sample files.
        /// </summary>
        public class DesignTimeManageDesignsDeviceViewModel
        {
            private readonly DeviceModel model;

            public string ID => model.ID;
            public string Name => model.Name;

            public List<DesignTimeSftpFileViewModel> FileCollection { get; }

            public DesignTimeManageDesignsDeviceViewModel(DeviceModel model)
            {
                this.model = model;
                FileCollection = new List<DesignTimeSftpFileViewModel>()
                {
                    new DesignTimeSftpFileViewModel("Fake Folder", true, 0),
                    new DesignTimeSftpFileViewModel("Fake design.EMB", false, 1000),
                    new DesignTimeSftpFileViewModel("Fake design 2.DST", false, 10000)
                };
            }
        }

        public class DesignTimeSftpFileViewModel
        {
            public string Name { get; set; }
            public string EditedName { get; set; }
            public bool IsEditing { get; set; }
            public bool IsDirectory { get; }
            public DateTime LastWriteTime { get; }
            public int Size { get; }

            public string FileType
            {
                get
                {
                    // For "Fake design.EMB", GetExtension gives ".EMB" and removing the dot gives
                    // "EMB", followed by a space and the localised file word. A name with no
                    // extension yields just a space and that word.
                    return IsDirectory ? 
                        ResManager.GetString(StrKeys.IDS_FOLDER) :
                        Path.GetExtension(Name).ToUpper().Replace(".", string.Empty) + " " + ResManager.GetString(StrKeys.IDS_FILE);
                }
            }

            public DesignTimeSftpFileViewModel(string name, bool isDirectory, int size)
            {
                Name = name;
                EditedName = name;
                IsEditing = false;
                IsDirectory = isDirectory;
                Size = size;
                // The timestamp is taken at construction, so each sample shows the moment the
                // designer built it.
                LastWriteTime = DateTime.Now;
            }

        }
    }
}
