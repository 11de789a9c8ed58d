/*
 * Wraps the stream of a connected TcpClient. Construction sets a 2-second read timeout and
 * discards bytes already waiting. Write joins several byte arrays into one network write, and Read
 * passes straight through to the socket stream.
 */
using ElmeTia.Logging;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using static ElmeTia.Model.Happy.HappyMachineConstants;

namespace ElmeTia.Model.Happy
{
    // This class wraps the network stream of a TCP client connected to a machine.
    internal class HappyNetworkStream
    {

        private const int TIMEOUT_IN_MILLISECONDS = 2000;   // How long to give the device to reply to commands
        private readonly NetworkStream networkStream;

        public HappyNetworkStream(TcpClient client)
        {
            networkStream = client.GetStream();
            // A read that gets no data within the timeout throws an IOException instead of
            // blocking.
            networkStream.ReadTimeout = TIMEOUT_IN_MILLISECONDS;

            // Draining here keeps a later read from picking up bytes received before this wrapper
            // existed.
            DrainIncomingData();
        }

        /// <summary>
        /// Fills the buffer from index 0 and returns the count actually read, which can be less
        /// than length.
        /// </summary>
        public int Read(byte[] buffer, int length) => networkStream.Read(buffer, 0, length);

        public void Write(params byte[][] buffers)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (byte[] buffer in buffers)
                {
                    // Empty arrays are skipped. For example, a 4-byte header and a 10-byte payload
                    // go out as a single 14-byte write.
                    if (buffer.Length > 0)
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }
                // GetBuffer returns the internal array, which can be longer than the data, so the
                // count is limited to stream.Length.
                networkStream.Write(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }

        public void DrainIncomingData()
        {
            byte[] buffer = new byte[READ_BUFFER_SIZE];
            // DataAvailable reflects only bytes already received, so the loop stops once the
            // socket buffer is empty rather than waiting for more.
            while (networkStream.DataAvailable)
            {
                networkStream.Read(buffer, 0, buffer.Length);
            }
        }

    }
}
