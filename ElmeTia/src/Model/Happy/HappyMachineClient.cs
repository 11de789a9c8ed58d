/*
 * Talks to one machine over an already connected TcpClient using fixed binary frames. The
 * constructor enables TCP keep-alive and runs the handshake at once, so a client exists only after
 * a valid greeting reply. That reply supplies the name, model and needle count, while the MAC
 * comes from the resolver. An upload runs in a fixed order: state check, header frame, one frame
 * per design chunk, then up to five readiness checks. Replies must match an exact length, prefix
 * and suffix, and a rejected reply is retried by reading again, never by resending the command.
 */
using ElmeTia.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace ElmeTia.Model.Happy
{
    public class HappyMachineClient : IHappyMachineClient
    {
        /// <summary>
        /// Frame data size in bytes: the header is always sent as one block of this size, and the
        /// design is cut into blocks of this size.
        /// </summary>
        private const int MAX_CHUNK_SIZE = 3072;
        private readonly IMACAddressResolver macAddressResolver;
        private readonly TcpClient client;
        private readonly DiscoveredHappyMachine discoveredHappyMachine;

        public event EventHandler<HappyMachineErrorEventArgs> UploadError;

        public HappyMachineClient(TcpClient client, IMACAddressResolver macAddressResolver)
        {
            this.macAddressResolver = macAddressResolver;
            this.client = client;

            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

            // This is a blocking network round trip inside the constructor, and a
            // HappyMachineException from it means no client object is created.
            discoveredHappyMachine = GetMachineDetails();
        }

        /// <summary>
        /// Sends the greeting command and treats any nonzero reply on a connected socket as alive.
        /// The reply content is not parsed, and exceptions from the stream are not caught here.
        /// </summary>
        public bool CheckConnection()
        {
            var stream = new HappyNetworkStream(client);
            var responseData = new byte[HappyMachineConstants.READ_BUFFER_SIZE];
            stream.Write(HappyMachineConstants.initiateCommandData);

            var readBytes = stream.Read(responseData, responseData.Length);
            if (readBytes == 0 || !client.Connected)
            {
                return false;
            }

            return true;
        }

        public void Close()
        {
            client?.Close();
        }

        public DiscoveredHappyMachine GetDiscoveredHappyMachine()
        {
            return discoveredHappyMachine;
        }

        /// <summary>
        /// Failures are reported twice: UploadError fires first, then the same exception is
        /// rethrown. Protocol errors carry their HappyMachineError in the event args, while any
        /// other failure, such as a missing file, raises the event with null args, so handlers must
        /// accept a null e.
        /// </summary>
        public void UploadFile(string designFilePath, string headerFilePath)
        {
            try
            {
                var stream = new HappyNetworkStream(client);
                CheckMachineAvailable(stream);
                UploadHeader(headerFilePath, stream);
                UploadDesign(designFilePath, stream);
            }
            catch (HappyMachineException ex)
            {
                UploadError?.Invoke(this, new HappyMachineErrorEventArgs(ex.Error));
                throw;
            }
            catch (Exception)
            {
                UploadError?.Invoke(this, null);
                throw;
            }
        }

        /// <summary>
        /// Sends the greeting once and reads up to MAX_COMMAND_RETRIES replies until one parses.
        /// The offsets below index into the full validated reply, prefix included.
        /// </summary>
        private DiscoveredHappyMachine GetMachineDetails()
        {
            var ipAddress = ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address;
            var stream = new HappyNetworkStream(client);
            stream.Write(HappyMachineConstants.initiateCommandData);

            byte[] machineInfo = null;
            for (var i = 0; i < HappyMachineConstants.MAX_COMMAND_RETRIES; i++)
            {
                if (ParseInitialCommandResponse(stream, out machineInfo))
                {
                    break;
                }
            }

            if (machineInfo is null)
            {
                throw new HappyMachineException(HappyMachineError.CommunicationFailed, "Failed to get machine details");
            }

            string machineModel = "";
            // Byte 32 is the lookup key into HappyMachineTypeToModel.
            HappyMachineConstants.HappyMachineTypeToModel.TryGetValue(machineInfo[32], out machineModel);
            // The name is the 17 ASCII bytes from offset 45, with surrounding whitespace trimmed.
            var machineName = System.Text.Encoding.ASCII.GetString(machineInfo, 45, 17).Trim();
            // The MAC is resolved from the remote IP, not read from the reply.
            var machineMac = macAddressResolver.GetMacAddressIPv4(ipAddress);

            // Byte 31 holds the needle count, so the value ranges from 0 to 255.
            var needlesCount = machineInfo[31];
            return new DiscoveredHappyMachine(machineName, machineMac, ipAddress, machineModel, needlesCount);
        }

        /// <summary>
        /// Accepts one read as the greeting reply only if the byte count equals
        /// initialCommandResponseLength exactly and the message prefix, five fixed bytes and the
        /// trailing suffix all match. A short, merged or malformed read returns false and its bytes
        /// are dropped, and the caller simply reads again.
        /// </summary>
        private bool ParseInitialCommandResponse(HappyNetworkStream stream, out byte[] responsePayload)
        {
            responsePayload = null;

            var prefixLength = HappyMachineConstants.machineMessagePrefix.Length;
            var suffixLength = HappyMachineConstants.initialCommandResponseSuffix.Length;
            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

            var bytesRead = stream.Read(buffer, buffer.Length);
            if (bytesRead != HappyMachineConstants.initialCommandResponseLength)
            {
                return false;
            }

            //begins with 
            var payloadPrefix = buffer.Take(prefixLength);
            if (!payloadPrefix.SequenceEqual(HappyMachineConstants.machineMessagePrefix))
            {
                return false;
            }

            // Indexes are zero-based, so index 6 is the byte that the constant names as the 7th.
            if (buffer[6] != HappyMachineConstants.initialCommandByte_7th ||
                buffer[7] != HappyMachineConstants.initialCommandByte_8th ||
                buffer[26] != HappyMachineConstants.initialCommandByte_27th ||
                buffer[28] != HappyMachineConstants.initialCommandByte_29th ||
                buffer[35] != HappyMachineConstants.initialCommandByte_36th)
            {
                return false;
            }

            //ends with 
            var payloadSuffix = buffer.Skip(HappyMachineConstants.initialCommandResponseLength - suffixLength).Take(suffixLength);
            if (!payloadSuffix.SequenceEqual(HappyMachineConstants.initialCommandResponseSuffix))
            {
                return false;
            }

            // The payload is the whole reply, prefix and suffix included, which is why the
            // caller's offsets count from the start of the message.
            responsePayload = buffer.Take(HappyMachineConstants.initialCommandResponseLength).ToArray();
            return true;
        }

        /// <summary>
        /// Clears pending input, sends the state query and throws unless a valid reply arrives. It
        /// throws CommunicationFailed when no read parses and Busy when the payload equals the busy
        /// payload; any other payload counts as available.
        /// </summary>
        private void CheckMachineAvailable(HappyNetworkStream stream)
        {
            // If we resume connection we want to clear lingering data
            stream.DrainIncomingData();
            stream.Write(HappyMachineConstants.checkMachineStateData);
            byte[] responsePayload = null;
            for (var i = 0; i < HappyMachineConstants.MAX_COMMAND_RETRIES; i++)
            {
                if (ParseCheckMachineAvailableResponse(stream, out responsePayload))
                {
                    break;
                }
            }

            if (responsePayload is null)
            {
                throw new HappyMachineException(HappyMachineError.CommunicationFailed, "Failed to check machine state");
            }

            if (responsePayload.SequenceEqual(HappyMachineConstants.checkMachineStateResponseBusyPayload))
            {
                throw new HappyMachineException(HappyMachineError.Busy, null);
            }
        }

        /// <summary>
        /// Expects exactly checkMachineStateResponseLength bytes laid out as message prefix, state
        /// response prefix, checkMachineStateResponsePayloadLength payload bytes, then the state
        /// suffix. On success only the payload bytes are returned.
        /// </summary>
        private bool ParseCheckMachineAvailableResponse(HappyNetworkStream stream, out byte[] responsePayload)
        {
            responsePayload = null;

            var prefixLength = HappyMachineConstants.machineMessagePrefix.Length;
            var responsePrefixLength = HappyMachineConstants.checkMachineStateResponsePrefix.Length;
            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

            var bytesRead = stream.Read(buffer, buffer.Length);
            if (bytesRead != HappyMachineConstants.checkMachineStateResponseLength)
            {
                return false;
            }

            //begins with 
            var payloadPrefix = buffer.Take(prefixLength);
            if (!payloadPrefix.SequenceEqual(HappyMachineConstants.machineMessagePrefix))
            {
                return false;
            }

            //response prefix
            var responsePrefix = buffer.Skip(prefixLength).Take(responsePrefixLength);
            if (!responsePrefix.SequenceEqual(HappyMachineConstants.checkMachineStateResponsePrefix))
            {
                return false;
            }

            //response suffix
            var responseSuffixBuffer = buffer.Skip(prefixLength + responsePrefixLength + HappyMachineConstants.checkMachineStateResponsePayloadLength).Take(HappyMachineConstants.checkMachineStateResponseSuffix.Length);
            if (!responseSuffixBuffer.SequenceEqual(HappyMachineConstants.checkMachineStateResponseSuffix))
            {
                return false;
            }

            responsePayload = buffer.Skip(prefixLength + responsePrefixLength).Take(HappyMachineConstants.checkMachineStateResponsePayloadLength).ToArray();
            return true;
        }

        private void UploadHeader(string headerPath, HappyNetworkStream stream)
        {
            using (var sourceStream = new FileStream(headerPath, FileMode.Open, FileAccess.Read))
            {
                // The buffer starts zeroed and is sent whole, so a header shorter than 3072 bytes
                // is padded with zeros and any bytes past 3072 are not sent.
                byte[] headerData = new byte[MAX_CHUNK_SIZE];
                sourceStream.Read(headerData, 0, MAX_CHUNK_SIZE);

                stream.Write(
                    HappyMachineConstants.designHeaderPrefix,
                    headerData,
                    HappyMachineConstants.designUploadSuffix
                );
            }

            // The header is acknowledged like a design chunk, with the same reply layout and the
            // same success payload.
            byte[] responsePayload = null;
            for (var i = 0; i < HappyMachineConstants.MAX_COMMAND_RETRIES; i++)
            {
                if (ParseUploadDesignResponse(stream, out responsePayload))
                {
                    break;
                }
            }

            if (responsePayload is null ||
                !responsePayload.SequenceEqual(HappyMachineConstants.uploadSuccessPayload))
            {
                throw new HappyMachineException(HappyMachineError.CommunicationFailed, "Could not upload .HP1 to the Happy Machine.");
            }
        }

        /// <summary>
        /// Sends the file as numbered chunks and waits for an acknowledgement after each one before
        /// sending the next, so one failed chunk aborts the rest with an exception naming its
        /// 1-based number.
        /// </summary>
        private void UploadDesign(string filePath, HappyNetworkStream stream)
        {
            using (var sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var fileInfo = new FileInfo(filePath);
                var fileLength = fileInfo.Length;
                // For example, a 7000-byte file gives ceil(7000 / 3072) = 3 chunks. An empty file
                // gives 0 chunks, so nothing is sent and only the readiness polling below runs.
                var chunkCount = (int)Math.Ceiling(fileLength / (double)MAX_CHUNK_SIZE);
                var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

                for (var i = 0; i < chunkCount; i++)
                {
                    var packetData = new byte[MAX_CHUNK_SIZE];
                    // Each packet is a fresh zeroed array, so the last chunk is padded to 3072
                    // bytes. In the 7000-byte example, chunk 3 reads 7000 - 2 * 3072 = 856 bytes.
                    sourceStream.Read(packetData, 0, (int)Math.Min(MAX_CHUNK_SIZE, (fileLength - (i * MAX_CHUNK_SIZE))));

                    // Number and count are 16-bit values in the host's byte order, taken from
                    // BitConverter, and numbering starts at 1.
                    var packetNumber = BitConverter.GetBytes((Int16)(i + 1));
                    var packetCount = BitConverter.GetBytes((Int16)chunkCount);

                    stream.Write(
                        HappyMachineConstants.designFilePrefix,
                        packetNumber,
                        packetCount,
                        packetData,
                        HappyMachineConstants.designUploadSuffix
                    );

                    byte[] responsePayload = null;
                    for (var ii = 0; ii < HappyMachineConstants.MAX_COMMAND_RETRIES; ii++)
                    {
                        if (ParseUploadDesignResponse(stream, out responsePayload))
                        {
                            break;
                        }
                    }

                    if (responsePayload is null ||
                        !responsePayload.SequenceEqual(HappyMachineConstants.uploadSuccessPayload))
                    {
                        throw new HappyMachineException(HappyMachineError.CommunicationFailed, $"Could not upload chunk {i + 1} to the Happy Machine.");
                    }
                }

                // Check machine availability until the happy machine is ready.
                for (var i = 0; i < 5; i++)
                {
                    try
                    {
                        // Each of the five tries waits one second first. After the fifth failure
                        // the loop simply ends, and UploadDesign returns without an error.
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                        CheckMachineAvailable(stream);
                        break;
                    }
                    catch (HappyMachineException ex) when (ex.Error == HappyMachineError.CommunicationFailed || ex.Error == HappyMachineError.Busy)
                    {
                        continue;
                    }
                    catch (IOException ex) when (ex.InnerException is SocketException socketException && socketException.ErrorCode == 10060)
                    {
                        // Only an IOException wrapping a SocketException with code 10060 is
                        // retried; other IO errors propagate.
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by header and chunk acknowledgements. The expected layout is message prefix,
        /// upload response prefix, skippableBytesFromPayloadLength unchecked bytes, a payload as
        /// long as uploadSuccessPayload, then the upload suffix, totalling
        /// checkUploadResponseLength bytes. The caller, not this method, compares the payload with
        /// uploadSuccessPayload.
        /// </summary>
        private bool ParseUploadDesignResponse(HappyNetworkStream stream, out byte[] responsePayload)
        {
            responsePayload = null;

            var packetLength = HappyMachineConstants.checkUploadResponseLength;
            var prefixLength = HappyMachineConstants.machineMessagePrefix.Length;
            var responsePrefixLength = HappyMachineConstants.checkUploadResponsePrefix.Length;
            var responseIdLength = HappyMachineConstants.skippableBytesFromPayloadLength;
            var responsePayloadLength = HappyMachineConstants.uploadSuccessPayload.Length;
            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

            var bytesRead = stream.Read(buffer, buffer.Length);
            if (bytesRead != packetLength)
            {
                return false;
            }

            //begins with 
            var payloadPrefix = buffer.Take(prefixLength);
            if (!payloadPrefix.SequenceEqual(HappyMachineConstants.machineMessagePrefix))
            {
                return false;
            }

            //response prefix
            var responsePrefix = buffer.Skip(prefixLength).Take(responsePrefixLength);
            if (!responsePrefix.SequenceEqual(HappyMachineConstants.checkUploadResponsePrefix))
            {
                return false;
            }

            //response suffix
            var responseSuffixBuffer = buffer.Skip(prefixLength + responsePrefixLength + responseIdLength + responsePayloadLength).Take(HappyMachineConstants.checkUploadResponseSuffix.Length);
            if (!responseSuffixBuffer.SequenceEqual(HappyMachineConstants.checkUploadResponseSuffix))
            {
                return false;
            }

            responsePayload = buffer.Skip(prefixLength + responsePrefixLength + responseIdLength).Take(responsePayloadLength).ToArray();
            return true;
        }
    }
}
