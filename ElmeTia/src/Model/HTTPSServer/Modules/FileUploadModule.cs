using ElmeTia.Logging;
using HttpMultipartParser;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post file uploads from a client.
    /// </summary>
    public abstract class FileUploadModule : HttpModuleBase
    {
        public FileUploadModule(IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) { }

        /// <summary>
        /// Reads a file from an <see cref="Ceen.IHttpRequest"/>.
        /// </summary>
        /// <param name="request">The request to read a file from.</param>
        /// <returns><see cref="MultipartFormData"/> from the provided request.</returns>
        protected MultipartFormData ReadFileFromHTTPRequest(Ceen.IHttpRequest request)
        {
            // Octet-stream parts are passed to the file handler in chunks; all other fields arrive
            // through the parameter handler.
            StreamingMultipartFormDataParser parser = new StreamingMultipartFormDataParser(request.Body, System.Text.Encoding.UTF8, bufferLength: 4096, new string[] { "octet-stream" });
            // Disposing the receiver at the end of the method detaches its handlers, but the
            // collected stream and parameters stay with the result.
            using var receiver = new FileReceiver(parser);
            // The whole body is read here, and the receiver's handlers fire for every part before
            // this call returns.
            parser.Run();

            MemoryStream fileStream = receiver.FileContentStream;

            // A form with no file part leaves both values null, and each caller chooses the status
            // for that case.
            if (receiver.FileName == null || fileStream == null)
                return null;

            // Writing left the position at the end, so the stream is rewound so that consumers
            // read the file from its first byte.
            fileStream.Position = 0;

            return new MultipartFormData(receiver.PostParams, fileStream, receiver.FileName);
        }

        /// <summary>
        /// Tries to get the modified date/time from a <see cref="MultipartFormData"/> object, if no date/time is available <see cref="DateTime.UtcNow"/> will be returned.
        /// </summary>
        /// <param name="data">The file data to try to fetch the time from.</param>
        /// <returns>The modified date/time from a <see cref="MultipartFormData"/> object, otherwise <see cref="DateTime.UtcNow"/>.</returns>
        protected DateTime GetDateTimeFromMultipartData(MultipartFormData data)
        {
            // RoundtripKind keeps the time zone the string carries. A trailing "Z" gives a UTC
            // value, an offset is converted to local time, and no zone gives Unspecified.
            if (data.PostParams.TryGetValue("dateModified", out string dateTimeString) 
                && DateTime.TryParse(dateTimeString, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsedDateTime))
            {
                return parsedDateTime;
            }

            // A missing or unparseable dateModified falls back to the upload time in UTC.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Class used to parse multipart form data into a <see cref="MultipartFormData"/> object.
        /// </summary>
        private class FileReceiver : IDisposable
        {
            /// <summary>
            /// The <see cref="StreamingMultipartFormDataParser"/> to parse the multipart data from.
            /// </summary>
            private readonly StreamingMultipartFormDataParser parser;

            /// <summary>
            /// A Dictionary containing string keys and value pairs for all multipart form parameters.
            /// </summary>
            public Dictionary<string, string> PostParams { get; }

            /// <summary>
            /// The file data read from the multipart form.
            /// </summary>
            public MemoryStream FileContentStream { get; private set; }

            /// <summary>
            /// The file name read from the multipart form.
            /// </summary>
            public string FileName { get; private set; }

            /// <summary>
            /// Constructor for <see cref="FileReceiver"/>.
            /// </summary>
            /// <param name="parser">The <see cref="StreamingMultipartFormDataParser"/> instance to read multipart form data from.</param>
            public FileReceiver(StreamingMultipartFormDataParser parser)
            {
                // One receiver collects a single request, so the parameter and file state start
                // empty for each parse.
                PostParams = new Dictionary<string, string>();
                FileContentStream = null;
                FileName = null;
                this.parser = parser;
                parser.FileHandler += FileBytesReceived;
                parser.ParameterHandler += ParameterParsed;
            }

            /// <summary>
            /// Unsubscribing here stops this receiver from taking events from any later run of the
            /// same parser.
            /// </summary>
            public void Dispose()
            {
                parser.ParameterHandler -= ParameterParsed;
                parser.FileHandler -= FileBytesReceived;
            }

            /// <summary>
            /// Add throws ArgumentException if a field name repeats. It escapes through parser.Run,
            /// and HttpModuleBase turns it into a 500 response.
            /// </summary>
            private void ParameterParsed(ParameterPart param)
                => PostParams.Add(param.Name, param.Data);

            /// <summary>
            /// The name and stream are created on the first file chunk. Chunks from every later
            /// file part are appended to the same stream.
            /// </summary>
            private void FileBytesReceived(string name, string fileName, string contentType, string contentDisposition, byte[] buffer, int bytes, int partNumber, IDictionary<string, string> additionalProperties)
            {
                // The file name is taken from the first file chunk received.
                if (FileContentStream == null && FileName == null)
                {
                    FileName = fileName;
                    FileContentStream = new MemoryStream();
                }

                FileContentStream.Write(buffer, 0, bytes);
            }
        }
    }
}
