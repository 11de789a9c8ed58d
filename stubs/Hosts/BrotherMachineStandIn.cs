// Stand-in for a Brother machine, a device host that is not rebuilt: an SNMP v1 agent on UDP
// (community "public") that answers a GetRequest for the five search variables, and its HTTPS API
// (its own self-signed certificate): GET /status, GET /info and the design upload POST
// /sewing/sewing.cgi. Uploaded files are kept for the test to read; a test may make the machine
// full. The BER encoding is written here, apart from the program's SNMP library stand-in, so the
// two check each other.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Model.Brother;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace ElmeTia.Stubs.Hosts
{
    public class BrotherMachineStandIn : IAsyncDisposable
    {
        public class Upload
        {
            public string FileName;
            public byte[] Content;
        }

        /// <summary>The only SNMP community the agent answers.</summary>
        private const string Community = "public";
        private const string PhysAddressOID = "1.3.6.1.2.1.2.2.1.6.1";
        private const string DeviceDescrOID = "1.3.6.1.2.1.25.3.2.1.3.1";
        private const string IPAddressOID = "1.3.6.1.4.1.2435.2.4.3.1240.5.2.3.0";
        private const string SysNameOID = "1.3.6.1.2.1.1.5.0";
        private const string SysLocationOID = "1.3.6.1.2.1.1.6.0";

        private readonly WebApplication app;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private readonly int snmpPort;
        private UdpClient udp;
        private Task snmpLoop;

        public IPAddress Address { get; }
        public X509Certificate2 Certificate { get; } = Certificates.CreateSelfSigned("machine");

        /// <summary>Physical address (interface 1), hex octets separated by ':'.</summary>
        public string MACAddress { get; set; } = "02:00:00:54:00:01";
        /// <summary>Device description (device 1); "brother sewing" for a sewing machine.</summary>
        public string Description { get; set; } = "brother sewing";

        /// <summary>GET /status: storage.free in bytes.</summary>
        public int StorageFree { get; set; } = 4000000;
        /// <summary>When set, every upload answers 413.</summary>
        public bool Full { get; set; }

        /// <summary>GET /info fields.</summary>
        public string Version { get; set; } = "1.00";
        /// <summary>Its first two digits are the model number.</summary>
        public string MachineID { get; set; } = "5412345678";
        public int Needles { get; set; } = 6;

        public ConcurrentQueue<Upload> Uploads { get; } = new ConcurrentQueue<Upload>();

        public BrotherMachineStandIn(IPAddress address = null, int snmpPort = 161, int httpsPort = 443)
        {
            Address = address ?? IPAddress.Loopback;
            this.snmpPort = snmpPort;

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(Address, httpsPort, listen => listen.UseHttps(Certificate));
            });
            app = builder.Build();
            app.Run(HandleAsync);
        }

        public async Task StartAsync()
        {
            udp = new UdpClient(new IPEndPoint(Address, snmpPort));
            snmpLoop = ServeSnmpAsync();
            await app.StartAsync();
        }

        public async ValueTask DisposeAsync()
        {
            stopping.Cancel();
            udp?.Close();
            if (snmpLoop != null)
            {
                await snmpLoop;
            }
            await app.StopAsync();
            await app.DisposeAsync();
        }

        private async Task HandleAsync(HttpContext context)
        {
            var method = context.Request.Method;
            var path = context.Request.Path.Value ?? "";
            if (method == "GET" && path == "/status")
            {
                await WriteJsonAsync(context, new JObject
                {
                    ["storage"] = new JObject { ["free"] = StorageFree, ["capacity"] = 8000000 }
                });
            }
            else if (method == "GET" && path == "/info")
            {
                await WriteJsonAsync(context, new JObject
                {
                    ["name"] = "Machine",
                    ["oem"] = (int)MachineOEM.Brother,
                    ["version"] = Version,
                    ["machine-id"] = MachineID,
                    ["features"] = new JObject { ["needles"] = Needles, ["postsize"] = 2000000 }
                });
            }
            else if (method == "POST" && path == "/sewing/sewing.cgi" && context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                var file = form.Files["myfile"];
                if (file == null)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                if (Full || file.Length > StorageFree)
                {
                    context.Response.StatusCode = 413;
                    return;
                }
                var content = new MemoryStream();
                await file.CopyToAsync(content);
                Uploads.Enqueue(new Upload { FileName = file.FileName, Content = content.ToArray() });
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static Task WriteJsonAsync(HttpContext context, JObject body)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToString());
        }

        private async Task ServeSnmpAsync()
        {
            while (!stopping.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync(stopping.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                byte[] reply;
                try
                {
                    reply = Answer(received.Buffer);
                }
                catch (InvalidDataException)
                {
                    // Not a message this agent reads: dropped, as an agent does.
                    continue;
                }
                if (reply == null)
                {
                    continue;
                }
                try
                {
                    await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The GetResponse to a v1 GetRequest with this agent's community, or null. An unknown
        /// variable gives noSuchName with its index, as in v1.
        /// </summary>
        private byte[] Answer(byte[] datagram)
        {
            int position = 0;
            var message = Ber.Read(datagram, ref position, datagram.Length);
            if (message.Tag != Ber.Sequence)
            {
                throw new InvalidDataException("The message is not a SEQUENCE.");
            }
            var parts = message.Children();
            if (parts.Count != 3 || parts[0].Tag != Ber.Integer || parts[1].Tag != Ber.OctetString)
            {
                throw new InvalidDataException("The message is not version, community, PDU.");
            }
            if (Ber.ReadInteger(parts[0]) != 0 || Encoding.UTF8.GetString(parts[1].Contents()) != Community ||
                parts[2].Tag != Ber.GetRequestPdu)
            {
                return null;
            }

            var pdu = parts[2].Children();
            if (pdu.Count != 4 || pdu[0].Tag != Ber.Integer || pdu[3].Tag != Ber.Sequence)
            {
                throw new InvalidDataException("The PDU is not request-id, error-status, error-index, bindings.");
            }
            long requestId = Ber.ReadInteger(pdu[0]);
            var requested = pdu[3].Children();

            var values = Values();
            var bindings = new List<byte[]>();
            int errorStatus = 0;
            int errorIndex = 0;
            for (int i = 0; i < requested.Count; i++)
            {
                var binding = requested[i].Children();
                if (requested[i].Tag != Ber.Sequence || binding.Count != 2 || binding[0].Tag != Ber.ObjectIdentifier)
                {
                    throw new InvalidDataException("A variable binding is not OID, value.");
                }
                if (!values.TryGetValue(Ber.ReadObjectIdentifier(binding[0]), out var value) && errorStatus == 0)
                {
                    errorStatus = 2;
                    errorIndex = i + 1;
                }
                bindings.Add(Ber.Encode(Ber.Sequence, binding[0].Whole(), value ?? Ber.Encode(Ber.Null)));
            }
            if (errorStatus != 0)
            {
                // A v1 error response carries the request's bindings unchanged.
                bindings = requested.Select(element => element.Whole()).ToList();
            }

            return Ber.Encode(Ber.Sequence,
                Ber.EncodeInteger(0),
                parts[1].Whole(),
                Ber.Encode(Ber.GetResponsePdu,
                    Ber.EncodeInteger(requestId),
                    Ber.EncodeInteger(errorStatus),
                    Ber.EncodeInteger(errorIndex),
                    Ber.Encode(Ber.Sequence, bindings.ToArray())));
        }

        /// <summary>Encoded values by OID, from the current properties.</summary>
        private Dictionary<string, byte[]> Values()
        {
            var mac = MACAddress.Split(':').Select(octet => Convert.ToByte(octet, 16)).ToArray();
            return new Dictionary<string, byte[]>
            {
                [PhysAddressOID] = Ber.Encode(Ber.OctetString, mac),
                [DeviceDescrOID] = Ber.EncodeText(Description),
                [IPAddressOID] = Ber.EncodeText(Address.ToString()),
                [SysNameOID] = Ber.EncodeText("machine"),
                // sysLocation: the name the program shows.
                [SysLocationOID] = Ber.EncodeText("Machine stand-in"),
            };
        }

        /// <summary>
        /// BER with definite lengths, for the few types an SNMP v1 get uses.
        /// </summary>
        private static class Ber
        {
            public const byte Integer = 0x02;
            public const byte OctetString = 0x04;
            public const byte Null = 0x05;
            public const byte ObjectIdentifier = 0x06;
            public const byte Sequence = 0x30;
            public const byte GetRequestPdu = 0xA0;
            public const byte GetResponsePdu = 0xA2;

            public class Element
            {
                public byte Tag;
                public byte[] Buffer;
                /// <summary>Where the tag is, where the contents start, and the contents' length.</summary>
                public int Start;
                public int Offset;
                public int Length;

                public byte[] Contents() => Buffer.Skip(Offset).Take(Length).ToArray();

                /// <summary>Tag, length and contents.</summary>
                public byte[] Whole() => Buffer.Skip(Start).Take(Offset + Length - Start).ToArray();

                public List<Element> Children()
                {
                    var children = new List<Element>();
                    int position = Offset;
                    while (position < Offset + Length)
                    {
                        children.Add(Read(Buffer, ref position, Offset + Length));
                    }
                    return children;
                }
            }

            public static Element Read(byte[] buffer, ref int position, int limit)
            {
                int start = position;
                if (limit - position < 2)
                {
                    throw new InvalidDataException("BER data ended inside an element header.");
                }
                byte tag = buffer[position++];
                int length = buffer[position++];
                if (length > 0x80)
                {
                    int count = length & 0x7F;
                    // Lengths that need more than three length octets are refused here, though
                    // X.690 allows up to 126.
                    if (count > 3 || limit - position < count)
                    {
                        throw new InvalidDataException("Unsupported BER length.");
                    }
                    length = 0;
                    for (int i = 0; i < count; i++)
                    {
                        length = (length << 8) | buffer[position++];
                    }
                }
                else if (length == 0x80)
                {
                    throw new InvalidDataException("Indefinite BER lengths are not used by SNMP.");
                }
                if (limit - position < length)
                {
                    throw new InvalidDataException("BER data ended inside an element.");
                }
                var element = new Element { Tag = tag, Buffer = buffer, Start = start, Offset = position, Length = length };
                position += length;
                return element;
            }

            public static long ReadInteger(Element element)
            {
                if (element.Tag != Integer || element.Length < 1 || element.Length > 8)
                {
                    throw new InvalidDataException("Not an INTEGER this agent reads.");
                }
                long value = (sbyte)element.Buffer[element.Offset];
                for (int i = 1; i < element.Length; i++)
                {
                    value = value * 256 + element.Buffer[element.Offset + i];
                }
                return value;
            }

            /// <summary>Dotted form, e.g. "1.3.6.1.2.1.1.5.0".</summary>
            public static string ReadObjectIdentifier(Element element)
            {
                var contents = element.Contents();
                if (contents.Length == 0 || (contents[contents.Length - 1] & 0x80) != 0)
                {
                    throw new InvalidDataException("Not an OBJECT IDENTIFIER.");
                }
                var arcs = new List<ulong>();
                ulong arc = 0;
                foreach (byte b in contents)
                {
                    arc = (arc << 7) | (b & 0x7Fu);
                    if ((b & 0x80) == 0)
                    {
                        arcs.Add(arc);
                        arc = 0;
                    }
                }
                // The first subidentifier holds the first two arcs as 40 * x + y.
                ulong first = Math.Min(arcs[0] / 40, 2);
                arcs.Insert(1, arcs[0] - first * 40);
                arcs[0] = first;
                return string.Join(".", arcs);
            }

            public static byte[] Encode(byte tag, params byte[][] contents)
            {
                int length = contents.Sum(part => part.Length);
                var encoded = new List<byte> { tag };
                if (length < 0x80)
                {
                    encoded.Add((byte)length);
                }
                else
                {
                    var lengthBytes = new List<byte>();
                    for (int rest = length; rest > 0; rest >>= 8)
                    {
                        lengthBytes.Insert(0, (byte)rest);
                    }
                    encoded.Add((byte)(0x80 | lengthBytes.Count));
                    encoded.AddRange(lengthBytes);
                }
                foreach (var part in contents)
                {
                    encoded.AddRange(part);
                }
                return encoded.ToArray();
            }

            /// <summary>Shortest two's complement, big-endian.</summary>
            public static byte[] EncodeInteger(long value)
            {
                var bytes = Enumerable.Range(0, 8).Select(i => (byte)(value >> (56 - 8 * i))).ToList();
                while (bytes.Count > 1 &&
                       ((bytes[0] == 0x00 && (bytes[1] & 0x80) == 0) || (bytes[0] == 0xFF && (bytes[1] & 0x80) != 0)))
                {
                    bytes.RemoveAt(0);
                }
                return Encode(Integer, bytes.ToArray());
            }

            public static byte[] EncodeText(string text) => Encode(OctetString, Encoding.UTF8.GetBytes(text));
        }
    }
}
