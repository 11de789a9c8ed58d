/*
 * A PersistentSFTPManager that runs each SFTP operation straight on its held client and always
 * reports success once the operation returns. Any exception from the operation propagates to the
 * caller. It is excluded from code coverage.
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
	[ExcludeFromCodeCoverage]
	public class BackgroundPersistentSFTPManager : PersistentSFTPManager, IBackgroundPersistentSFTPManager, IPersistentSFTPManager, ISFTPManager, IDisposable
	{
		public BackgroundPersistentSFTPManager(DeviceModel target, IDeviceCommandFactory commandFactory, ILEDManager ledManager, IKeyStorage keyStorage, IDeviceUnmountTransactionFactory deviceUnmountTransactionFactory, IApplicationSettingsProvider settingsProvider, IDeviceHeartbeatMonitor heartbeatMonitor)
			: base(target, commandFactory, ledManager, keyStorage, deviceUnmountTransactionFactory, settingsProvider, heartbeatMonitor)
		{
		}

		/// <summary>
		/// ExecuteClientOperation, as overridden in PersistentSFTPManager, calls the operation with
		/// the held client as it is, without connecting it first.
		/// </summary>
		protected override bool PerformSFTPOperation(DeviceModel target, Action<SftpClient> sftpOperation)
		{
			ExecuteClientOperation(target, sftpOperation);
			return true;
		}
	}
}
