/*
 * Reads a device's file listing in the background and reports it as XML for polling clients. The
 * constructor raises the static FileSystemReadFromDevice event on a thread-pool task, passing
 * callbacks for state changes and for each file found. The subscriber fills the list through
 * AddDeviceContent while QueryContent may read it from another thread, so both lock the list. With
 * no subscriber, the task completes at once with no files.
 */
using ElmeTia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ElmeTia.Logging;
using Renci.SshNet.Common;

namespace ElmeTia.Model.HTTPSServer
{
    public class DeviceFileSystemTask : DeviceTaskBase
    {
        public static EventHandler<FileSystemReadFromDeviceEventArgs> FileSystemReadFromDevice;
        
        readonly struct FileAttributes
        {
            public readonly string name;
            public readonly string dateModified;
            public readonly string byteSize;

            public FileAttributes(string fileName, string fileDateMod, string fileSize)
            {
                name = fileName;
                dateModified = fileDateMod;
                byteSize = fileSize;
            }
        }

        private readonly Task _task;
        protected override Task task => _task;

        private List<FileAttributes> deviceContent = new List<FileAttributes>();

        public DeviceFileSystemTask(string deviceID)
        {
            var arg = new FileSystemReadFromDeviceEventArgs(deviceID, UploadStateChanged, AddDeviceContent);
            _task = Task.Run(() => { FileSystemReadFromDevice?.Invoke(this, arg); });
        }

        protected override string QueryContent()
        {
            List<FileAttributes> snapshot;
            // Copying under the lock lets the XML be built without holding it while entries keep
            // arriving; each query returns every entry gathered so far, not just the new ones.
            lock (deviceContent) { snapshot = deviceContent.ToList(); }
            //construct XML query with TFV file name results
            return new XDocument(
                        new XElement("Root",
                            new XElement("TaskState", (int)State),
                            new XElement("DeviceFiles", snapshot.Where(fileAttribute => filterExtensions(fileAttribute.name)).Select(fileAttribute =>
                                new XElement("File",
                                    new XElement("Name", fileAttribute.name),
                                    new XElement("DateModified", fileAttribute.dateModified),
                                    new XElement("SizeInBytes", fileAttribute.byteSize))))))
                    .ToString();
        }

        //SFTP calls us back with device content. This content will then return to Desky
        private void AddDeviceContent(string name, string dateMod, string size)
        {
            lock (deviceContent) { deviceContent.Add(new FileAttributes(name, dateMod, size)); }
        }

        private bool filterExtensions(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            // Names ending in .INF or .BMP, in any case, are left out; a name with no extension
            // gets an empty extension from Path.GetExtension and passes.
            return !extension.Equals(".INF", StringComparison.OrdinalIgnoreCase) && !extension.Equals(".BMP", StringComparison.OrdinalIgnoreCase);
        }
    }
}
