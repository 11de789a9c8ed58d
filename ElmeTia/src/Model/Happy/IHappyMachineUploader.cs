using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Uploads a design and its header file to a Happy machine.
    /// </summary>
    public interface IHappyMachineUploader
    {
        Task UploadFile(string designFilePath, string headerFilePath, string machineID);
    }
}
