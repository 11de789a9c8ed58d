using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Handles uploading files to Happy machines
    /// </summary>
    public class HappyMachineUploader : IHappyMachineUploader
    {
        private readonly IHappyMachineDiscoverer happyMachineDiscoverer;
        private readonly IMachineLockRegistry machineLockRegistry;

        public HappyMachineUploader(IHappyMachineDiscoverer happyMachineDiscoverer, IMachineLockRegistry machineLockRegistry)
        {
            this.happyMachineDiscoverer = happyMachineDiscoverer;
            this.machineLockRegistry = machineLockRegistry;
        }

        /// <summary>
        /// Upload the given design file and its header file to the given machine. Returns when the
        /// upload is complete.
        /// </summary>
        /// <exception cref="HappyMachineException">Couldn't find the machine or upload failed</exception>
        public async Task UploadFile(string designFilePath, string headerFilePath, string machineID)
        {
            // The client is looked up before the lock is taken, so an unknown machine fails at
            // once without waiting on another upload.
            var happyClient = await happyMachineDiscoverer.GetClientAsync(machineID);
            if (happyClient == null)
            {
                throw new HappyMachineException(HappyMachineError.NotFound, null);
            }
            
            // The per-machine lock keeps uploads to one machine from overlapping, and disposal
            // releases it even if UploadFile throws.
            using (await machineLockRegistry.AcquireMachineLockAsync(machineID))
            {
                happyClient.UploadFile(designFilePath, headerFilePath);
            }
        }
    }
}
