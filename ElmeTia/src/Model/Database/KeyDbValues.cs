/*
 * Single KeyStorage row keyed by ContainerName, holding an SSH public key.
 */
namespace ElmeTia.Model.Database
{
    public class KeyDbValues
    {
        public string ContainerName { get; set; }
        public string SSHPublicKey { get; set; }
    }
}
