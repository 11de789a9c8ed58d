/*
 * Wraps one Happy machine connection, built by the factory from a TcpClient or a discovered
 * machine. Failed uploads are reported through UploadError.
 */
using System;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Connection to one Happy machine.
    /// </summary>
    public interface IHappyMachineClient
    {
        event EventHandler<HappyMachineErrorEventArgs> UploadError;

        bool CheckConnection();
        void Close();
        DiscoveredHappyMachine GetDiscoveredHappyMachine();
        void UploadFile(string designFilePath, string headerFilePath);
    }
}
