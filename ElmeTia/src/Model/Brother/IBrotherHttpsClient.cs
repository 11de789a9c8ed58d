using System;
using System.Threading.Tasks;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// HTTPS client for one Brother machine.
    /// </summary>
    public interface IBrotherHttpsClient : IDisposable
    {
        Task<BrotherMachineGetInfoResponse> GetInfoAsync();
        Task<BrotherMachineGetStatusResponse> GetStatusAsync();
        Task UploadFileAsync(string filepath);
    }
}
