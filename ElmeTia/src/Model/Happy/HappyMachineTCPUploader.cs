/*
 * Sends a .TAP design and its .HP1 header to a Happy machine over the connection that
 * HappyMachineConnections holds. UploadFile checks the paths, waits for the held client, then
 * takes the same per-machine lock the connection probe uses. Under that lock it drains stale input
 * and runs three exchanges in order: a state check, the header frame and the design frames. Each
 * exchange writes and then reads one reply whose content decides success, and failed checks throw
 * InvalidOperationException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    public class HappyMachineTCPUploader : IHappyMachineTCPUploader
    {
        /// <summary>
        /// Payload size of every header and design frame; shorter data is zero-padded up to it.
        /// </summary>
        private const int MAX_CHUNK_SIZE = 3 * 1024;
        /// <summary>
        /// Read timeout in milliseconds applied to the held stream before the upload's reads.
        /// </summary>
        private const int timeoutInMilliseconds = 30000;

        private readonly IHappyMachineConnections happyMachineConnections;
        private readonly IMACAddressResolver macAddressResolver;
        private readonly IMachineLockRegistry machineLockRegistry;

        public HappyMachineTCPUploader(IHappyMachineConnections happyMachineConnections,
                                       IMachineLockRegistry machineLockRegistry,
                                       IMACAddressResolver macAddressResolver)
        {
            this.happyMachineConnections = happyMachineConnections;
            this.macAddressResolver = macAddressResolver;
            this.machineLockRegistry = machineLockRegistry;
        }

		public async Task UploadFile(string filePath, string machineID)
        {
            // The extension check ignores case because it upper-cases first. The header must sit
            // beside the design with the same name and an .HP1 extension.
            if(Path.GetExtension(filePath).ToUpper() != ".TAP")
            {
                throw new InvalidOperationException("Please upload a Happy machine file type (.TAP)!");
            }

            var headerPath = Path.ChangeExtension(filePath, ".HP1");

            if(!File.Exists(headerPath))
            {
                throw new InvalidOperationException($"{headerPath} does not exist!");
            }

            // May wait about 32 seconds for the machine to be held before null comes back.
            var client = await happyMachineConnections.GetClientAsync(machineID);

            if(client == null)
            {
                throw new InvalidOperationException($"The Happy machine is unavailable right now, try again later.");
            }

            // Holding the lock for the whole exchange keeps the 30-second probe from writing into
            // the middle of an upload.
            using(await machineLockRegistry.AcquireMachineLockAsync(machineID))
            {
                var stream = client.GetStream();
                stream.ReadTimeout = timeoutInMilliseconds;

                var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

                // Stale bytes are drained so each following read gets only its own reply.
                while (stream.DataAvailable)
                {
                    stream.Read(buffer, 0, buffer.Length);
                }

                CheckMachineAvailable(stream);
                UploadHeader(headerPath, stream);
                UploadDesign(filePath, stream);
            }
        }

        /// <summary>
        /// The reply must be exactly checkMachineStateResponseLength bytes with 'S' at offset 7, or
        /// the upload stops before any file data is sent.
        /// </summary>
        private void CheckMachineAvailable(NetworkStream stream)
        {
            stream.Write(HappyMachineConstants.checkMachineStateData, 0, HappyMachineConstants.checkMachineStateData.Length);
            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

            var bytesRead = stream.Read(buffer, 0, buffer.Length);
            if(bytesRead != HappyMachineConstants.checkMachineStateResponseLength || buffer[7] != 'S')
            {
                throw new InvalidOperationException($"Happy Machine is unavailable right now, try again later.");
            }
        }

        /// <summary>
        /// Reads at most 3072 header bytes into a zeroed buffer and always sends the full buffer,
        /// so a shorter header is zero-padded and a longer one is cut. The frame is prefix, payload
        /// and suffix, and the reply needs 'Y' at offset 13.
        /// </summary>
        private void UploadHeader(string headerPath, NetworkStream stream)
        {
            var headerData = new byte[MAX_CHUNK_SIZE];

            using (var fileStream = new FileStream(headerPath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Read(headerData, 0, MAX_CHUNK_SIZE);

                stream.Write(HappyMachineConstants.designHeaderPrefix, 0, HappyMachineConstants.designHeaderPrefix.Length);
                stream.Write(headerData, 0, headerData.Length);
                stream.Write(HappyMachineConstants.designUploadSuffix, 0, HappyMachineConstants.designUploadSuffix.Length);
            }

            var readBuffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];
            stream.Read(readBuffer, 0, readBuffer.Length);

            if (readBuffer[13] != 'Y')
            {
                throw new InvalidOperationException($"Could not upload .HP1 to the Happy Machine.");
            }
        }

        /// <summary>
        /// Each frame is the prefix, then the 1-based frame number and the total count as 16-bit
        /// BitConverter values, then the payload zero-padded to 3072 bytes, then the suffix. A 'Y'
        /// at offset 13 of the reply is needed before the next frame is sent. For a 7000-byte file,
        /// chunkCount is ceil(7000 / 3072) = 3, and the last frame carries 7000 - 6144 = 856 bytes
        /// plus 2216 zero bytes.
        /// </summary>
        private void UploadDesign(string filePath, NetworkStream stream)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var fileSize = new FileInfo(filePath).Length;

                var chunkCount = (int)Math.Ceiling(fileSize / (double)MAX_CHUNK_SIZE);
                var chunkTapeData = new byte[MAX_CHUNK_SIZE];
                var curBytesRead = 0;

                var readBuffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

                for (var curChunk = 0; curChunk < chunkCount; curChunk++)
                {
                    // The read size is capped by the bytes left, and curBytesRead, not the
                    // requested size, decides how much padding follows.
                    curBytesRead = fileStream.Read(chunkTapeData, 0, (int)Math.Min(MAX_CHUNK_SIZE, fileSize - (curChunk * MAX_CHUNK_SIZE)));

                    stream.Write(HappyMachineConstants.designFilePrefix, 0, HappyMachineConstants.designFilePrefix.Length);

                    byte[] curChunkNum = BitConverter.GetBytes((Int16)(curChunk + 1));
                    stream.Write(curChunkNum, 0, curChunkNum.Length);

                    byte[] chunkCountBytes = BitConverter.GetBytes((Int16)chunkCount);
                    stream.Write(chunkCountBytes, 0, chunkCountBytes.Length);
                    stream.Write(chunkTapeData, 0, curBytesRead);

                    if (curBytesRead < MAX_CHUNK_SIZE)
                    {
                        stream.Write(new byte[MAX_CHUNK_SIZE - curBytesRead], 0, MAX_CHUNK_SIZE - curBytesRead);
                    }

                    stream.Write(HappyMachineConstants.designUploadSuffix, 0, HappyMachineConstants.designUploadSuffix.Length);

                    // A closed connection, which reads zero bytes, or a missing 'Y' stops the
                    // upload at this frame, with the earlier frames already sent.
                    if (stream.Read(readBuffer, 0, readBuffer.Length) == 0 || readBuffer[13] != 'Y')
                    {
                        throw new InvalidOperationException($"Could not upload chunk {curChunk + 1} to the Happy Machine.");
                    }
                }

                // Leftover reply bytes are drained before the lock is released.
                while (stream.DataAvailable)
                {
                    stream.Read(readBuffer, 0, readBuffer.Length);
                }
            }
        }
    }
}
