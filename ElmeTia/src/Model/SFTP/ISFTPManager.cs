using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;

namespace ElmeTia.Model.SFTP
{
    /// <summary>
    /// Provides an API for direct file authentication and manipulation on a
    /// specified device. File authentication and manipulation generally refers
    /// to the deletion, copying and writing of directories and files.
    /// </summary>
    public interface ISFTPManager
    {
        /// <summary>
        /// Returns the file at a specified path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to the file.</param>
        /// <returns>The file, or null if it doesn't exist or there was an error.</returns>
        ISftpFile GetFile(DeviceModel target, string path);

        /// <summary>
        /// Returns whether the path exists on the device.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to test.</param>
        /// <returns>True if the path exists, false if the path doesn't exist or there was an error.</returns>
        bool PathExists(DeviceModel target, string path);

        /// <summary>
        /// Downloads a file from the device.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="remotePath">Path to the file on the device.</param>
        /// <param name="fileContentStream">The stream to which the file contents will be written.</param>
        /// <returns>True if successful, false if not.</returns>
        bool DownloadFile(DeviceModel target, string remotePath, Stream fileContentStream, Action<UInt64> downloadCallback = null);

        /// <summary>
        /// Uploads a file to the device.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="fileContentStream">The stream from which the file contents will be read.</param>
        /// <param name="remotePath">Path where the file will be written on the device.</param>
        /// <param name="uploadCallback">This function will be called during the upload.</param>
        /// <param name="forceOverwrite">If true, the target file will be overwritten if it already exists
        /// and the technique for doing this is device-specific in the implementing class.</param>
        /// <returns>True if successful, false if not.</returns>
        bool UploadFile(DeviceModel target, Stream fileContentStream, string remotePath,
            Action<UInt64> uploadCallback = null, bool forceOverwrite = true);

        /// <summary>
        /// Rename the file at the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="originalPath">Original path of the file.</param>
        /// <param name="newPath">Path under which to rename the file. Directory hierarchy will need to exist already.</param>
        /// <returns>True if successful.</returns>
        bool RenameFile(DeviceModel target, string originalPath, string newPath);

        /// <summary>
        /// Deletes the file at the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to the file.</param>
        /// <returns>True if successful, false if not.</returns>
        bool Delete(DeviceModel target, string path);

        /// <summary>
        /// Deletes the directory and all files within for the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to the directory.</param>
        /// <returns>True if successful, false if not.</returns>
        bool DeleteDirectory(DeviceModel target, string path);

        /// <summary>
        /// Deletes only files that are located in the root folder, does not delete files within directories.
        /// </summary>
        bool DeleteRootFiles(DeviceModel target);

        /// <summary>
        /// Creates a new directory with the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path for the new directory.</param>
        /// <returns>True if successful, false if not.</returns>
        bool CreateDirectory(DeviceModel target, string path);

        /// <summary>
        /// Lists the files and directories in the root directory of the device.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <returns>A list of the files and directories in the root directory.</returns>
        List<ISftpFile> ListRootDirectory(DeviceModel target);

        /// <summary>
        /// Lists the files and directories in the directory at the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to the directory.</param>
        /// <returns>A list of the files and directories in the specified directory.</returns>
        List<ISftpFile> ListDirectory(DeviceModel target, string path);

        /// <summary>
        /// Lists the files and directories in the directory at the current working directory of the device.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <returns>A list of the files and directories in the current working directory.</returns>
        List<ISftpFile> ListCurrentDirectory(DeviceModel target);

        /// <summary>
        /// Changes the current working directory of the device to the one at the provided path.
        /// </summary>
        /// <param name="target">Target machine</param>
        /// <param name="path">Path to the directory.</param>
        /// <returns>True if successful, false if not.</returns>
        bool ChangeDirectory(DeviceModel target, string path);

        /// <summary>
        /// A long-running operation that updates the StorageUsed property of the provided DeviceModel
        /// by traversing the file system of the connected device.
        /// </summary>
        /// <param name="target">The DeviceModel whose StorageUsed property is to be updated.</param>
        /// <returns>true if successfully updates the StorageUsed property, given a valid target.</returns>
        bool UpdateStorageUsed(DeviceModel target);
    }
}
