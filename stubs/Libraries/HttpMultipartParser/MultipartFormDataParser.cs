// Stand-in for the HttpMultipartParser library, written from this program's calls.
// Covers: MultipartFormDataParser.Parse(Stream, Encoding, int, string[]) and
// GetParameterValue(string). File parts are read past, since the program reads only fields
// through this class.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HttpMultipartParser
{
    /// <summary>
    /// Reads a whole multipart/form-data body and keeps its fields.
    /// </summary>
    public class MultipartFormDataParser
    {
        private readonly List<ParameterPart> parameters = new List<ParameterPart>();

        private MultipartFormDataParser()
        {
        }

        /// <summary>
        /// Parts are told apart as <see cref="StreamingMultipartFormDataParser"/> does.
        /// </summary>
        public static MultipartFormDataParser Parse(Stream stream, Encoding encoding, int bufferSize = 4096, string[] binaryMimeTypes = null)
        {
            var result = new MultipartFormDataParser();
            var parser = new StreamingMultipartFormDataParser(stream, encoding, bufferSize, binaryMimeTypes);
            parser.ParameterHandler += part => result.parameters.Add(part);
            parser.Run();
            return result;
        }

        /// <summary>
        /// The first field with this name, or null.
        /// </summary>
        public string GetParameterValue(string name)
        {
            return parameters.FirstOrDefault(parameter => parameter.Name == name)?.Data;
        }
    }
}
