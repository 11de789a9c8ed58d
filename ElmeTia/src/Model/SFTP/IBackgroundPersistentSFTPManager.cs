namespace ElmeTia.Model.SFTP
{
    /// <summary>
    /// Persistent SFTP manager whose operations run straight on its held client.
    /// </summary>
    public interface IBackgroundPersistentSFTPManager : IPersistentSFTPManager
    {
    }
}
