using Renci.SshNet;

namespace ElmeTia.Model.SFTP
{
    public interface ISFTPManagerFactory
    {
        /// <summary>
        /// Creates an IPersistentSFTPManager initialised with the data for the provided
        /// DeviceModel, defaulting to AuthenticationType cert and saves the password to
        /// the DeviceModel.BasicAuthenticationPassword variable. This ConnectionInfo
        /// cannot work with devices using a blank password so, to work on those, USB must
        /// be used.
        /// </summary>
        /// <param name="target">The device to initialise the manager with.</param>
        /// <returns>An AuthenticationType.Cert IPersistentSFTPManager initialised with the data
        /// from the provided DeviceModel.</returns>
        IPersistentSFTPManager CreateManager(DeviceModel target);
        /// <summary>
        /// Takes the same device data as CreateManager but returns the background manager type.
        /// </summary>
        IBackgroundPersistentSFTPManager CreateBackgroundManager(DeviceModel target);

        /// <summary>
        /// Managers made by either create method are handed back here once the consecutive file
        /// operations on the device are done.
        /// </summary>
        void Destroy(IPersistentSFTPManager sftpManager);
    }
}
