/*
 * Keeps one SftpClient and one device unmount transaction for its whole lifetime. The constructor
 * creates the transaction first and then gets a client from the base class; if that fails, the
 * transaction is destroyed and the exception rethrown. The overrides send client requests to the
 * held client and connect it only when it is asked for. Dispose records storage usage and
 * disconnects if connected, then disposes the client and destroys the transaction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Security;
using Renci.SshNet;

namespace ElmeTia.Model.SFTP
{
	public class PersistentSFTPManager : SFTPManager, IPersistentSFTPManager, ISFTPManager, IDisposable
	{
		private readonly SftpClient client;

		private readonly DeviceUnmountTransaction mountTransaction;

		private readonly DeviceModel target;

		[ExcludeFromCodeCoverage]
		public string WorkingDirectory => client.WorkingDirectory;

		public PersistentSFTPManager(DeviceModel target, IDeviceCommandFactory commandFactory, ILEDManager ledManager, IKeyStorage keyStorage, IDeviceUnmountTransactionFactory deviceUnmountTransactionFactory, IApplicationSettingsProvider settingsProvider, IDeviceHeartbeatMonitor heartbeatMonitor)
			: base(commandFactory, ledManager, keyStorage, deviceUnmountTransactionFactory, settingsProvider, heartbeatMonitor)
		{
			this.target = target;
			mountTransaction = deviceUnmountTransactionFactory.Create(target);
			try
			{
				// The call goes to the base version explicitly, because the override below reads
				// the client field, which is still null at this point.
				client = base.GetBackingStoreSftpClient(target);
			}
			catch
			{
				deviceUnmountTransactionFactory.Destroy(mountTransaction);
				throw;
			}
		}

		public void Dispose()
		{
			try
			{
				if (client.IsConnected)
				{
					// Errors from updating usage or disconnecting are logged, and the cleanup
					// below still runs.
					UpdateDeviceStorageUsage(target, client);
					client.Disconnect();
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to update device storage usage");
			}
			client.Dispose();
			// The transaction is released only after the client has been disposed.
			deviceUnmountTransactionFactory.Destroy(mountTransaction);
		}

		protected override SftpClient GetBackingStoreSftpClient(DeviceModel target)
		{
			// Connects on first use and reuses the open connection afterwards.
			if (!client.IsConnected)
			{
				client.Connect();
			}
			return client;
		}

		protected override void ExecuteClientOperation(DeviceModel target, Action<SftpClient> sftpOperation)
		{
			sftpOperation(client);
		}
	}
}
