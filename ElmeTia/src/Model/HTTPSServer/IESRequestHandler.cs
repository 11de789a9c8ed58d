/*
 * Device pushes take the file as a MemoryStream with its name and DesignConversionOptions. Brother
 * and Happy machine pushes take the same arguments with a machine ID instead. Queue pushes take a
 * modification date instead of options. Reads and pulls name only the device, plus the wanted file
 * names for a pull.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElmeTia.Model.HTTPSServer
{
    /// <summary>
    /// Handles the client software's requests from the HTTPS modules and passes file transfers on
    /// to the subscribers of its events.
    /// </summary>
    public interface IESRequestHandler
    {
        event EventHandler<FilePushedToDeviceEventArgs> FilePushedToDevice;
        event EventHandler<FilePushedToQueueEventArgs> FilePushedToQueue;
        event EventHandler<FileSystemReadFromDeviceEventArgs> FileSystemReadFromDevice;
        event EventHandler<FilePulledFromDeviceEventArgs> FilePulledFromDevice;

        /// <summary>
        /// Transfer tasks are named by a GUID string; the query returns a string, and cancelling
        /// returns nothing.
        /// </summary>
        string HandleTransferTaskQuery(string taskGUID);
        void HandleCancelTaskQuery(string taskGUID);
        string HandleFilePushedToDevice(MemoryStream fileContents, string fileName, string deviceID, DesignConversionOptions fileOptions);
        string HandleFilePushedToBrotherMachine(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions);
        string HandleFilePushedToHappyMachine(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions);
        void HandleFilePushedToQueue(MemoryStream fileContents, string fileName, DateTime dateModified);
        string HandleFileSystemReadFromDevice(string deviceID);
        string HandleFilePulledFromDevice(string deviceID, IEnumerable<string> fileNames);
        /// <summary>
        /// There is one connections handler for each of versions 2 to 4, plus a legacy one;
        /// HTTPAPIVersion lists VER_01 to VER_04.
        /// </summary>
        string HandleConnectionsV2();
        string HandleConnectionsV3();
        string HandleConnectionsV4();
        string HandleLegacyConnections();
    }
}
