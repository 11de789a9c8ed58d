// Stand-in for a Happy machine, a device host that is not rebuilt. Like the machine, it is the TCP
// client: it dials the hub's Happy listener and keeps the connection open. It answers the identity
// command (RI) with its name, model type and needle count, and the state command (RJ) with
// available or busy. It acknowledges each upload frame and keeps the frames' payloads. Each reply
// goes out in one write, as the hub reads every reply whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Stubs.Hosts
{
    public class HappyMachineStandIn : IDisposable, IAsyncDisposable
    {
        /// <summary>One upload: the header frame and the design frames that followed it.</summary>
        public class Upload
        {
            /// <summary>The header frame's 3072-byte payload: the start of the .HP1, zero-padded.</summary>
            public byte[] Header;
            /// <summary>The design frames' 3072-byte payloads in arrival order; the last is zero-padded.</summary>
            public List<byte[]> Payloads = new List<byte[]>();
            /// <summary>The packet number and packet count each design frame carried.</summary>
            public List<(int Number, int Count)> Packets = new List<(int Number, int Count)>();

            /// <summary>The payloads joined: the design file, then zeros up to a multiple of 3072.</summary>
            public byte[] Design => Payloads.SelectMany(payload => payload).ToArray();
        }

        private const int PayloadLength = 3072;
        private const int PayloadOffset = 13;

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly List<Upload> uploads = new List<Upload>();
        private TcpClient client;
        private Task serving;
        private volatile bool busy;
        private bool expectHeader = true;

        /// <summary>At most 17 ASCII characters; the reply pads it with spaces.</summary>
        public string Name { get; set; } = "Machine stand-in";
        /// <summary>1 to 16 name a model; other values give the hub no model.</summary>
        public byte ModelType { get; set; } = 3;
        public byte NeedleCount { get; set; } = 12;

        /// <summary>When true, the state command answers busy.</summary>
        public bool Busy
        {
            get => busy;
            set => busy = value;
        }

        public IReadOnlyList<Upload> Uploads
        {
            get
            {
                lock (uploads)
                {
                    return uploads.ToList();
                }
            }
        }

        /// <summary>Dials the hub's listener on loopback, then serves its commands until disposed.</summary>
        public async Task ConnectAsync(int port)
        {
            client = new TcpClient { NoDelay = true };
            await client.ConnectAsync(IPAddress.Loopback, port);
            serving = Task.Run(() => ServeAsync(client.GetStream(), cancellation.Token));
        }

        public void Dispose()
        {
            cancellation.Cancel();
            client?.Close();
            try
            {
                serving?.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        public async ValueTask DisposeAsync()
        {
            cancellation.Cancel();
            client?.Close();
            if (serving != null)
            {
                try
                {
                    await serving;
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task ServeAsync(NetworkStream stream, CancellationToken token)
        {
            var pending = new List<byte>();
            var buffer = new byte[8192];
            while (!token.IsCancellationRequested)
            {
                int read;
                try
                {
                    read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is OperationCanceledException)
                {
                    return;
                }
                if (read == 0)
                {
                    return;
                }
                pending.AddRange(buffer.Take(read));

                while (TakeMessage(pending, out var message))
                {
                    var reply = Answer(message);
                    if (reply == null)
                    {
                        continue;
                    }
                    try
                    {
                        await stream.WriteAsync(reply, 0, reply.Length, token);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is OperationCanceledException)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Hub messages start with 55 3C (commands come after six zero bytes), then two more bytes,
        /// then the count of the bytes that follow (u16 LE). Bytes before a start are dropped.
        /// </summary>
        private static bool TakeMessage(List<byte> pending, out byte[] message)
        {
            message = null;
            var start = 0;
            while (start + 1 < pending.Count && !(pending[start] == 0x55 && pending[start + 1] == 0x3C))
            {
                start++;
            }
            pending.RemoveRange(0, start);
            if (pending.Count < 6)
            {
                return false;
            }
            var length = 6 + (pending[4] | (pending[5] << 8));
            if (pending.Count < length)
            {
                return false;
            }
            message = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            return true;
        }

        private byte[] Answer(byte[] message)
        {
            if (message[3] == 0x52 && message.Length >= 8)
            {
                if (message[6] == 0x52 && message[7] == 0x49)
                {
                    return IdentityReply();
                }
                if (message[6] == 0x52 && message[7] == 0x4A)
                {
                    // The hub checks the state before each upload: the next frame is a header.
                    lock (uploads)
                    {
                        expectHeader = true;
                    }
                    return StateReply();
                }
                return null;
            }
            if (message[3] == 0x4D && message.Length == PayloadOffset + PayloadLength + 2)
            {
                Keep(message);
                return new byte[] { 0x55, 0x3E, 0x55, 0x4D, 0x0A, 0x00, 0x50, 0x50, 0x52, 0x00, 0x00, 0x00, 0x00, 0x59, 0x0D, 0x00 };
            }
            return null;
        }

        /// <summary>The header frame looks like design packet 1 of 1; only its place after RJ tells it apart.</summary>
        private void Keep(byte[] frame)
        {
            var payload = new byte[PayloadLength];
            Array.Copy(frame, PayloadOffset, payload, 0, PayloadLength);
            lock (uploads)
            {
                if (expectHeader)
                {
                    expectHeader = false;
                    uploads.Add(new Upload { Header = payload });
                    return;
                }
                var upload = uploads[uploads.Count - 1];
                upload.Payloads.Add(payload);
                upload.Packets.Add((BitConverter.ToInt16(frame, 9), BitConverter.ToInt16(frame, 11)));
            }
        }

        /// <summary>66 bytes; the hub checks bytes 0-3, 6, 7, 26, 28, 35 and 63-65.</summary>
        private byte[] IdentityReply()
        {
            var reply = new byte[66];
            new byte[] { 0x55, 0x3E, 0x55, 0x4D, 0x3C, 0x00, 0x50, 0x49 }.CopyTo(reply, 0);
            reply[26] = 0x54;
            reply[28] = 0x43;
            reply[31] = NeedleCount;
            reply[32] = ModelType;
            reply[35] = 0x52;
            Encoding.ASCII.GetBytes((Name ?? "").PadRight(17).Substring(0, 17)).CopyTo(reply, 45);
            new byte[] { 0x00, 0x0D, 0x00 }.CopyTo(reply, 63);
            return reply;
        }

        /// <summary>15 bytes; the five state bytes are 44 44 00 00 00 for busy.</summary>
        private byte[] StateReply()
        {
            var state = Busy ? new byte[] { 0x44, 0x44, 0x00, 0x00, 0x00 } : new byte[] { 0x53, 0x00, 0x00, 0x00, 0x00 };
            var reply = new byte[15];
            new byte[] { 0x55, 0x3E, 0x55, 0x4D, 0x09, 0x00, 0x44 }.CopyTo(reply, 0);
            state.CopyTo(reply, 7);
            new byte[] { 0x00, 0x0D, 0x00 }.CopyTo(reply, 12);
            return reply;
        }
    }
}
