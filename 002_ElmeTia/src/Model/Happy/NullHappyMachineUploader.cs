using ElmeTia.ViewModel;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    class NullHappyMachineUploader : IHappyMachineUploader
    {
        /// <summary>
        /// Returns null, not a completed Task.
        /// </summary>
        public Task UploadFile(string designFilePath, string headerFilePath, string machineID)
        {
            return null;
        }
    }
}
