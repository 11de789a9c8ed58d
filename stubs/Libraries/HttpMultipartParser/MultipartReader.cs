// Stand-in for the HttpMultipartParser library, written from this program's calls.
// Covers: the buffered reading both parsers share: lines (headers, boundaries) and part bodies
// read up to the next boundary, handed on in chunks so files are never held whole.
using System;
using System.IO;

namespace HttpMultipartParser
{
    internal sealed class MultipartReader
    {
        private readonly Stream stream;
        private byte[] buffer;
        private int start;
        private int end;
        private bool endOfStream;

        public MultipartReader(Stream stream, int bufferLength)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            buffer = new byte[Math.Max(bufferLength, 256)];
        }

        /// <summary>
        /// The next line without its CRLF (a bare LF also ends a line); null at the end of the
        /// stream.
        /// </summary>
        public byte[] ReadLine()
        {
            // Bytes after start already searched for LF; kept as a count because Fill moves them.
            int searched = 0;
            while (true)
            {
                int lf = Array.IndexOf(buffer, (byte)'\n', start + searched, end - start - searched);
                if (lf >= 0)
                {
                    int lineEnd = lf > start && buffer[lf - 1] == '\r' ? lf - 1 : lf;
                    var line = new byte[lineEnd - start];
                    Array.Copy(buffer, start, line, 0, line.Length);
                    start = lf + 1;
                    return line;
                }

                searched = end - start;
                if (!Fill(growIfFull: true))
                {
                    if (start == end)
                    {
                        return null;
                    }
                    var rest = new byte[end - start];
                    Array.Copy(buffer, start, rest, 0, rest.Length);
                    start = end;
                    return rest;
                }
            }
        }

        /// <summary>
        /// Hands every byte before <paramref name="delimiter"/> to <paramref name="sink"/>
        /// (buffer, offset, count), then skips the delimiter. False when the stream ends first.
        /// </summary>
        public bool ReadUntil(byte[] delimiter, Action<byte[], int, int> sink)
        {
            if (buffer.Length < delimiter.Length * 2)
            {
                Array.Resize(ref buffer, delimiter.Length * 2);
            }

            while (true)
            {
                int found = IndexOf(delimiter);
                if (found >= 0)
                {
                    if (found > start)
                    {
                        sink(buffer, start, found - start);
                    }
                    start = found + delimiter.Length;
                    return true;
                }

                // Bytes that cannot be the beginning of a delimiter are safe to hand on now.
                int safe = end - (delimiter.Length - 1);
                if (safe > start)
                {
                    sink(buffer, start, safe - start);
                    start = safe;
                }

                if (!Fill(growIfFull: false))
                {
                    return false;
                }
            }
        }

        private int IndexOf(byte[] pattern)
        {
            int last = end - pattern.Length;
            for (int i = start; i <= last; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves the unread bytes to the front and reads more after them. False at the end of the
        /// stream.
        /// </summary>
        private bool Fill(bool growIfFull)
        {
            if (endOfStream)
            {
                return false;
            }

            if (start > 0)
            {
                Array.Copy(buffer, start, buffer, 0, end - start);
                end -= start;
                start = 0;
            }
            if (end == buffer.Length && growIfFull)
            {
                Array.Resize(ref buffer, buffer.Length * 2);
            }

            int read = stream.Read(buffer, end, buffer.Length - end);
            if (read == 0)
            {
                endOfStream = true;
                return false;
            }
            end += read;
            return true;
        }
    }
}
