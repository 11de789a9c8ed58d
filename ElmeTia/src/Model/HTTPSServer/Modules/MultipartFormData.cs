using System.Collections.Generic;
using System.IO;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// Class containing the key data read from a multipart form.
    /// </summary>
    public class MultipartFormData
    {
        /// <summary>
        /// Dictionary of string,string values containing data from the multipart form (used for machine representation etc.)
        /// </summary>
        public Dictionary<string, string> PostParams { get; }
        /// <summary>
        /// The contents of the file uploaded to the multipart form.
        /// </summary>
        public MemoryStream FileContents { get; }
        /// <summary>
        /// The name of the file uploaded to the multipart form.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Constructor for MultipartFormData
        /// </summary>
        /// <param name="postParams">Parameters passed via the MultipartForm</param>
        /// <param name="fileContents">Contents of the file</param>
        /// <param name="fileName">Name of the file</param>
        public MultipartFormData(Dictionary<string, string> postParams, MemoryStream fileContents, string fileName)
        {
            // The dictionary and stream are stored as given, so this object shares them with
            // whoever built it.
            PostParams = postParams;
            // When built by ReadFileFromHTTPRequest, the stream is already positioned at 0.
            FileContents = fileContents;
            FileName = fileName;
        }
    }
}
