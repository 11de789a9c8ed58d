/*
 * Makes the base wrapper create each device's manager through the factory's
 * CreateBackgroundManager.
 */
namespace ElmeTia.Model.SFTP
{
	public class BackgroundSFTPManagerDestructionWrapper : SFTPManagerDestructionWrapper
	{
		public BackgroundSFTPManagerDestructionWrapper(ISFTPManagerFactory factory)
			: base(factory)
		{
		}

		protected override IPersistentSFTPManager CreateManagerInternal(DeviceModel device)
		{
			return factory.CreateBackgroundManager(device);
		}
	}
}
