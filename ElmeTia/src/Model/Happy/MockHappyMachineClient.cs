/*
 * Client with no network, whose behaviour is set by IsConnected. When true, connection checks pass
 * and uploads do nothing. When false, checks fail and an upload raises UploadError with
 * CommunicationFailed, then throws an IOException, the same event-then-throw order as the real
 * client.
 */
using System;
using System.IO;

namespace ElmeTia.Model.Happy
{
    class MockHappyMachineClient : IHappyMachineClient
    {
        private readonly DiscoveredHappyMachine discoveredHappyMachine;

        public event EventHandler<HappyMachineErrorEventArgs> UploadError;

        public bool IsConnected { get; set; } = true;

        public MockHappyMachineClient(DiscoveredHappyMachine discoveredHappyMachine)
        {
            this.discoveredHappyMachine = discoveredHappyMachine;
        }

        public bool CheckConnection()
        {
            return IsConnected;
        }

        public DiscoveredHappyMachine GetDiscoveredHappyMachine()
        {
            return discoveredHappyMachine;
        }

        public void UploadFile(string filePath, string headerPath)
        {
            if (!IsConnected)
            {
                UploadError?.Invoke(this, new HappyMachineErrorEventArgs(HappyMachineError.CommunicationFailed));
                throw new IOException("Mock happy client is disconnected.");
            }
        }

        public void Close()
        {
        }
    }
}
