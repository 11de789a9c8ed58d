/*
 * Uploader that sends nothing; every call completes at once without touching the files or any
 * machine.
 */
using ElmeTia.ViewModel;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    class NullHappyMachineUploader : IHappyMachineUploader
    {
        /// <summary>
        /// Returns a completed Task.
        /// </summary>
        public Task UploadFile(string designFilePath, string headerFilePath, string machineID)
        {
            return Task.FromResult(0);
        }
    }
}
