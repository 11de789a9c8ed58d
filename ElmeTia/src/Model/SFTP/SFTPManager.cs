using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Security;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace ElmeTia.Model.SFTP
{
	/// <summary>
	/// Reaches a device's storage over SFTP with the hub's SSH key. Each operation pauses the
	/// device's heartbeat timeout and, unless a subclass keeps its own client, unmounts the
	/// storage from the machine and connects a new client for its duration. A failed operation is
	/// logged and reported as false (or null).
	/// </summary>
	public class SFTPManager : ISFTPManager
	{
		/// <summary>
		/// The device account that the hub's public key is installed for.
		/// </summary>
		private const string DeviceUserName = "root";

		protected readonly IDeviceCommandFactory commandFactory;
		protected readonly ILEDManager ledManager;
		protected readonly IKeyStorage keyStorage;
		protected readonly IDeviceUnmountTransactionFactory deviceUnmountTransactionFactory;
		protected readonly IApplicationSettingsProvider settingsProvider;
		protected readonly IDeviceHeartbeatMonitor heartbeatMonitor;

		public SFTPManager(IDeviceCommandFactory commandFactory, ILEDManager ledManager, IKeyStorage keyStorage, IDeviceUnmountTransactionFactory deviceUnmountTransactionFactory, IApplicationSettingsProvider settingsProvider, IDeviceHeartbeatMonitor heartbeatMonitor)
		{
			this.commandFactory = commandFactory;
			this.ledManager = ledManager;
			this.keyStorage = keyStorage;
			this.deviceUnmountTransactionFactory = deviceUnmountTransactionFactory;
			this.settingsProvider = settingsProvider;
			this.heartbeatMonitor = heartbeatMonitor;
		}

		public ISftpFile GetFile(DeviceModel target, string path)
		{
			ISftpFile file = null;
			PerformSFTPOperation(target, client => file = client.Get(path));
			return file;
		}

		public bool PathExists(DeviceModel target, string path)
		{
			bool exists = false;
			return PerformSFTPOperation(target, client => exists = client.Exists(path)) && exists;
		}

		public bool DownloadFile(DeviceModel target, string remotePath, Stream fileContentStream, Action<ulong> downloadCallback = null)
		{
			return PerformSFTPOperation(target, client => client.DownloadFile(remotePath, fileContentStream, downloadCallback));
		}

		/// <summary>
		/// Without forceOverwrite an existing file throws SftpFileOverwriteException; a file that
		/// does not fit in the device's memory size throws SftpExceededStorageException.
		/// </summary>
		public bool UploadFile(DeviceModel target, Stream fileContentStream, string remotePath, Action<ulong> uploadCallback = null, bool forceOverwrite = true)
		{
			return PerformSFTPOperation(target, client =>
			{
				if (!forceOverwrite && client.Exists(remotePath))
				{
					throw new SftpFileOverwriteException($"{remotePath} already exists on device {target.ID}.");
				}
				if (target.MemorySize > 0 && fileContentStream.CanSeek)
				{
					long replaced = client.Exists(remotePath) ? client.Get(remotePath).Attributes.Size : 0;
					if (GetUsedBytes(client, "/") - replaced + (fileContentStream.Length - fileContentStream.Position) > target.MemorySize)
					{
						throw new SftpExceededStorageException($"{remotePath} does not fit in the storage of device {target.ID}.");
					}
				}
				client.UploadFile(fileContentStream, remotePath, true, uploadCallback);
			});
		}

		public bool RenameFile(DeviceModel target, string originalPath, string newPath)
		{
			return PerformSFTPOperation(target, client => client.RenameFile(originalPath, newPath));
		}

		public bool Delete(DeviceModel target, string path)
		{
			return PerformSFTPOperation(target, client => client.Delete(path));
		}

		public bool DeleteDirectory(DeviceModel target, string path)
		{
			return PerformSFTPOperation(target, client => DeleteDirectory(client, path));
		}

		public bool DeleteRootFiles(DeviceModel target)
		{
			return PerformSFTPOperation(target, client =>
			{
				foreach (var file in List(client, "/").Where(file => !file.IsDirectory))
				{
					file.Delete();
				}
			});
		}

		/// <summary>
		/// Creates every missing folder of the path, so "EMB/embf/" creates EMB and then EMB/embf.
		/// </summary>
		public bool CreateDirectory(DeviceModel target, string path)
		{
			return PerformSFTPOperation(target, client =>
			{
				string folder = path.StartsWith("/") ? "/" : "";
				foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					folder += part;
					if (!client.Exists(folder))
					{
						client.CreateDirectory(folder);
					}
					folder += "/";
				}
			});
		}

		public List<ISftpFile> ListRootDirectory(DeviceModel target)
		{
			return ListDirectory(target, "/");
		}

		public List<ISftpFile> ListDirectory(DeviceModel target, string path)
		{
			List<ISftpFile> files = null;
			PerformSFTPOperation(target, client => files = List(client, path));
			return files ?? new List<ISftpFile>();
		}

		public List<ISftpFile> ListCurrentDirectory(DeviceModel target)
		{
			List<ISftpFile> files = null;
			// ".." stays: the file manager lists it to go up a folder.
			PerformSFTPOperation(target, client => files = client.ListDirectory(client.WorkingDirectory).ToList());
			return files ?? new List<ISftpFile>();
		}

		public bool ChangeDirectory(DeviceModel target, string path)
		{
			return PerformSFTPOperation(target, client => client.ChangeDirectory(path));
		}

		public bool UpdateStorageUsed(DeviceModel target)
		{
			return PerformSFTPOperation(target, client => UpdateDeviceStorageUsage(target, client));
		}

		/// <summary>
		/// A new client for the device, connected with the hub's SSH key.
		/// </summary>
		protected virtual SftpClient GetBackingStoreSftpClient(DeviceModel target)
		{
			if (target.NetworkConnection == null)
			{
				throw new InvalidOperationException($"Device {target.ID} has no network connection.");
			}
			var client = new SftpClient(target.NetworkConnection.IPAddress, DeviceUserName, keyStorage.SSHPrivateKey)
			{
				OperationTimeout = TimeSpan.FromMilliseconds(settingsProvider.SFTPOperationTimeoutMs)
			};
			client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(settingsProvider.SFTPOperationTimeoutMs);
			try
			{
				client.Connect();
			}
			catch
			{
				client.Dispose();
				throw;
			}
			return client;
		}

		/// <summary>
		/// Keeps the storage unmounted from the machine while a new client runs the operation.
		/// </summary>
		protected virtual void ExecuteClientOperation(DeviceModel target, Action<SftpClient> sftpOperation)
		{
			var mountTransaction = deviceUnmountTransactionFactory.Create(target);
			try
			{
				using (var client = GetBackingStoreSftpClient(target))
				{
					sftpOperation(client);
					client.Disconnect();
				}
			}
			finally
			{
				deviceUnmountTransactionFactory.Destroy(mountTransaction);
			}
		}

		/// <summary>
		/// The device's heartbeat may stop while its storage is in use, so its timeout is paused.
		/// </summary>
		protected virtual bool PerformSFTPOperation(DeviceModel target, Action<SftpClient> sftpOperation)
		{
			heartbeatMonitor.PauseTimeout(target.ID);
			try
			{
				ExecuteClientOperation(target, sftpOperation);
				return true;
			}
			catch (Exception ex) when (!(ex is SftpFileOverwriteException || ex is SftpExceededStorageException))
			{
				Log.Exception(ex, $"SFTP operation failed on device (Tag {target.ID}).");
				return false;
			}
			finally
			{
				heartbeatMonitor.UnpauseTimeout(target.ID);
			}
		}

		/// <summary>
		/// StorageUsed becomes the used share of the device's memory size and MemoryAvailable the
		/// bytes left, from the sizes of all files on the device.
		/// </summary>
		protected void UpdateDeviceStorageUsage(DeviceModel target, SftpClient client)
		{
			long used = GetUsedBytes(client, "/");
			if (target.MemorySize > 0)
			{
				target.StorageUsed = Math.Min(1.0, (double)used / target.MemorySize);
				target.MemoryAvailable = (int)Math.Max(0, target.MemorySize - used);
			}
		}

		private static List<ISftpFile> List(SftpClient client, string path)
		{
			return client.ListDirectory(path).Where(file => file.Name != "." && file.Name != "..").ToList();
		}

		private static long GetUsedBytes(SftpClient client, string path)
		{
			return List(client, path).Sum(file => file.IsDirectory ? GetUsedBytes(client, file.FullName) : file.Attributes.Size);
		}

		private static void DeleteDirectory(SftpClient client, string path)
		{
			foreach (var file in List(client, path))
			{
				if (file.IsDirectory)
				{
					DeleteDirectory(client, file.FullName);
				}
				else
				{
					file.Delete();
				}
			}
			client.DeleteDirectory(path);
		}
	}
}
