/*
 * Uploads a design file to the machine with the given ID.
 */
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    public interface IHappyMachineTCPUploader
    {
        Task UploadFile(string filePath, string machineID);
    }
}
