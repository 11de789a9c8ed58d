/*
 * Static helpers for streams, hex text, file names and paths. Hex encoding and decoding are paired
 * through UTF-8, and decoding hands back unparseable input unchanged. GetUniqueFileName keeps
 * building candidates until one is absent from the given list. The one-argument MakeRelativePath
 * calls the two-argument one with the application base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace ElmeTia.Utilities
{
    public static class IOUtils
    {
        public static Stream StringToStream(string str, Encoding encoding = null)
        {
            // The stream wraps the encoded bytes and starts at position zero, ready to read; a
            // null encoding means UTF-8.
            return new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(str) ?? Encoding.UTF8.GetBytes(str));
        }

        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Each UTF-8 byte becomes two uppercase hex digits, and BitConverter's dashes are
        /// stripped, so "Hi" gives "4869". Null or empty input gives an empty string.
        /// </summary>
        public static string EncodeHexString(string utf8String)
        {
            if (string.IsNullOrEmpty(utf8String))
            {
                return string.Empty;
            }

			return BitConverter.ToString(Encoding.UTF8.GetBytes(utf8String)).Replace("-", string.Empty);
        }

        public static string DecodeHexString(string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                return string.Empty;
            }

            // If hexString is a valid file path, return hexString without
            // modification.
            try
            {
                // The length is halved with integer division, so an odd trailing character is
                // ignored: "4869A" decodes only "4869" to "Hi".
                byte[] bytes = new byte[hexString.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    // A pair that is not hex, such as "zz", makes Convert.ToByte throw, which
                    // sends the whole input back unchanged through the catch blocks below.
                    bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                }

                return Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                return hexString;
            }
            catch (ArgumentException)
            {
                return hexString;
            }
        }

        /// <summary>
        /// Returns fileFullName if the list lacks it, otherwise inserts a bracketed counter before
        /// the extension. Example: "a.txt" with the list {"a.txt", "a (2).txt"} first becomes "a
        /// (2).txt", which is also taken, so the counter is read as 2 and the result is "a
        /// (3).txt".
        /// </summary>
        public static string GetUniqueFileName(string fileFullName, IEnumerable<string> fileList)
        {
            string name = Path.GetFileNameWithoutExtension(fileFullName);
            string extension = Path.GetExtension(fileFullName);

            // Special case when file starts with '.' and is considered to be part of filename, so swap them
            if (string.IsNullOrEmpty(name))
            {
                // For ".gitignore" the name is empty and the extension is ".gitignore"; swapping
                // makes it the name, so a duplicate becomes ".gitignore (2)".
                Swap(ref name, ref extension);
            }
            // Special case where file name ends with '.'
            else if (string.IsNullOrEmpty(extension) && fileFullName.EndsWith("."))
            {
                // For "file." the extension is empty, so the trailing dot is put back as the
                // extension and a duplicate becomes "file (2).".
                extension += ".";
            }


            // Each pass builds the next candidate from the original name and extension, then
            // checks the list again.
            while (fileList.Contains(fileFullName))
            {
                // Look for number in brackets just before extension
                Regex regex = new Regex(@"\((?<number>\d+)\)(\.\w*)?$", RegexOptions.Compiled);
                // The pattern matches a bracketed number at the end, optionally followed by a dot
                // and extension, as in "(2).txt".
                Match match = regex.Match(fileFullName);

                int fileCounter;
                // A candidate already ending in (n) moves on to n+1; any other duplicate starts at
                // 2.
                if (match.Success && int.TryParse(match.Result("${number}"), out fileCounter))
                {
                    // Second or later name duplicate - increment existing number
                    fileCounter++;

                    // name and extension come from the original name, so only the counter
                    // changes between iterations.
                    fileFullName = $"{name} ({fileCounter}){extension}";
                }
                else
                {
                    // First name duplicate
                    fileFullName = name + " (2)" + extension;
                }
            }

            return fileFullName;
        }

        /// <summary>
        /// Both arguments must be absolute paths, since the Uri constructor rejects relative
        /// strings. A from path without a trailing separator counts as a file, so from "C:\a\b" to
        /// "C:\a\b\c.txt" gives "b/c.txt". The result uses forward slashes and is unescaped, so
        /// spaces stay spaces.
        /// </summary>
        public static string MakeRelativePath(string from, string to)
        {
            Uri fromUri = new Uri(from);
            Uri toUri = new Uri(to);
            return Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());
        }

        public static string MakeRelativePath(string to)
        {
            return MakeRelativePath(AppDomain.CurrentDomain.BaseDirectory, to);
        }
        private static void Swap(ref string a, ref string b)
        {
            var temp = a;
            a = b;
            b = temp;
        }
    }
}
