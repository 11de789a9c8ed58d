// Stand-in for the HttpMultipartParser library, written from this program's calls.
// Covers: StreamingMultipartFormDataParser(Stream, Encoding, bufferLength, string[]) with the
// FileHandler and ParameterHandler events and Run(); ParameterPart (Name, Data). The third
// constructor parameter is named bufferLength because the program passes it by that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HttpMultipartParser
{
    /// <summary>
    /// Receives one chunk of a file part. <paramref name="partNumber"/> counts the chunks of that
    /// part from 0; <paramref name="contentDisposition"/> is the disposition type ("form-data");
    /// <paramref name="additionalProperties"/> holds the disposition's other parameters.
    /// </summary>
    public delegate void FileStreamDelegate(string name, string fileName, string contentType, string contentDisposition,
        byte[] buffer, int bytes, int partNumber, IDictionary<string, string> additionalProperties);

    public delegate void ParameterDelegate(ParameterPart part);

    /// <summary>
    /// A form field that is not a file.
    /// </summary>
    public class ParameterPart
    {
        public ParameterPart(string name, string data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public string Data { get; }
    }

    /// <summary>
    /// Reads a multipart/form-data body part by part. The boundary is taken from the body's first
    /// line. A part is a file when its Content-Disposition has a filename or its Content-Type
    /// contains one of the binary MIME types (so "octet-stream" matches
    /// "application/octet-stream"); a file's bytes go to <see cref="FileHandler"/> in chunks of
    /// at most bufferLength bytes, and every other part goes whole to
    /// <see cref="ParameterHandler"/>. A malformed body throws <see cref="InvalidDataException"/>.
    /// </summary>
    public class StreamingMultipartFormDataParser
    {
        private readonly Stream stream;
        private readonly Encoding encoding;
        private readonly int bufferLength;
        private readonly string[] binaryMimeTypes;

        public StreamingMultipartFormDataParser(Stream stream, Encoding encoding, int bufferLength = 4096, string[] binaryMimeTypes = null)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.encoding = encoding ?? Encoding.UTF8;
            this.bufferLength = bufferLength > 0 ? bufferLength : 4096;
            this.binaryMimeTypes = binaryMimeTypes ?? new[] { "application/octet-stream" };
        }

        public event FileStreamDelegate FileHandler;

        public event ParameterDelegate ParameterHandler;

        /// <summary>
        /// Reads the whole body, raising the handlers as each part is read.
        /// </summary>
        public void Run()
        {
            var reader = new MultipartReader(stream, bufferLength);

            byte[] firstLine;
            do
            {
                firstLine = reader.ReadLine();
            }
            while (firstLine != null && firstLine.Length == 0);

            string boundary = firstLine == null ? null : encoding.GetString(firstLine).TrimEnd();
            if (boundary == null || !boundary.StartsWith("--", StringComparison.Ordinal) || boundary.Length == 2)
            {
                throw new InvalidDataException("The multipart body does not start with a boundary line.");
            }
            byte[] delimiter = encoding.GetBytes("\r\n" + boundary);

            while (true)
            {
                ReadPart(reader, delimiter);

                // The rest of the boundary line: "--" closes the body; otherwise a part follows.
                byte[] rest = reader.ReadLine();
                if (rest == null || encoding.GetString(rest).StartsWith("--", StringComparison.Ordinal))
                {
                    return;
                }
            }
        }

        private void ReadPart(MultipartReader reader, byte[] delimiter)
        {
            var headers = ReadHeaders(reader);

            headers.TryGetValue("Content-Disposition", out string dispositionHeader);
            var (dispositionType, parameters) = ParseDisposition(dispositionHeader ?? string.Empty);
            parameters.TryGetValue("name", out string name);
            parameters.TryGetValue("filename", out string fileName);
            if (!headers.TryGetValue("Content-Type", out string contentType))
            {
                contentType = "text/plain";
            }

            bool isFile = fileName != null ||
                          binaryMimeTypes.Any(type => contentType.Contains(type, StringComparison.OrdinalIgnoreCase));
            bool complete;
            if (isFile)
            {
                var additionalProperties = parameters
                    .Where(parameter => parameter.Key != "name" && parameter.Key != "filename")
                    .ToDictionary(parameter => parameter.Key, parameter => parameter.Value, StringComparer.OrdinalIgnoreCase);
                int partNumber = 0;

                complete = reader.ReadUntil(delimiter, (data, offset, count) =>
                {
                    for (int done = 0; done < count; done += bufferLength)
                    {
                        var chunk = new byte[Math.Min(bufferLength, count - done)];
                        Array.Copy(data, offset + done, chunk, 0, chunk.Length);
                        FileHandler?.Invoke(name, fileName, contentType, dispositionType, chunk, chunk.Length, partNumber++, additionalProperties);
                    }
                });

                // An empty file still reaches the handler once.
                if (complete && partNumber == 0)
                {
                    FileHandler?.Invoke(name, fileName, contentType, dispositionType, Array.Empty<byte>(), 0, 0, additionalProperties);
                }
            }
            else
            {
                using var value = new MemoryStream();
                complete = reader.ReadUntil(delimiter, (data, offset, count) => value.Write(data, offset, count));
                if (complete)
                {
                    ParameterHandler?.Invoke(new ParameterPart(name, encoding.GetString(value.ToArray())));
                }
            }

            if (!complete)
            {
                throw new InvalidDataException("The multipart body ended before its closing boundary.");
            }
        }

        /// <summary>
        /// Header lines up to the empty line; names compared without case.
        /// </summary>
        private Dictionary<string, string> ReadHeaders(MultipartReader reader)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (true)
            {
                byte[] line = reader.ReadLine();
                if (line == null)
                {
                    throw new InvalidDataException("The multipart body ended inside a part's headers.");
                }
                if (line.Length == 0)
                {
                    return headers;
                }

                string text = encoding.GetString(line);
                int colon = text.IndexOf(':');
                if (colon > 0)
                {
                    headers[text.Substring(0, colon).Trim()] = text.Substring(colon + 1).Trim();
                }
            }
        }

        /// <summary>
        /// "form-data; name=\"a\"; filename=\"b.pes\"" gives the type and its parameters, with
        /// quotes and backslash escapes removed.
        /// </summary>
        private static (string Type, Dictionary<string, string> Parameters) ParseDisposition(string header)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < header.Length; i++)
            {
                char c = header[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == '\\' && quoted && i + 1 < header.Length)
                {
                    current.Append(c);
                    c = header[++i];
                }
                else if (c == ';' && !quoted)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            tokens.Add(current.ToString());

            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var token in tokens.Skip(1))
            {
                int equals = token.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                string key = token.Substring(0, equals).Trim();
                parameters[key] = Unquote(token.Substring(equals + 1).Trim());
            }
            return (tokens[0].Trim(), parameters);
        }

        private static string Unquote(string value)
        {
            if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
            {
                return value;
            }

            var result = new StringBuilder();
            for (int i = 1; i < value.Length - 1; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length - 1)
                {
                    i++;
                }
                result.Append(value[i]);
            }
            return result.ToString();
        }
    }
}
