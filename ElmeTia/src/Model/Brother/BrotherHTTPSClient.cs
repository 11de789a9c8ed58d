/*
 * A typed HttpClient that talks HTTPS to one machine at a fixed IP address. It sends JSON GET
 * requests for info and status, and a hand-built multipart POST that uploads a design file. Each
 * request is sent while holding the lock that the lock registry hands out for this machine's ID,
 * so requests made through the registry to the same machine do not overlap. Failures become
 * HttpException with a status code: connection errors map to ServiceUnavailable, non-success
 * responses keep their own status, and unreadable JSON maps to UnprocessableEntity. The message
 * handler, including proxy settings, is built statically before the base constructor runs.
 */
using ElmeTia.Logging;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// HTTP client for interacting with Brother machines.
    /// </summary>
    public class BrotherHttpsClient : HttpClient, IBrotherHttpsClient
    {
        private const string INFO_ENDPOINT = "info";
        private const string STATUS_ENDPOINT = "status";
        private const string UPLOAD_ENDPOINT = "sewing/sewing.cgi";
        
        private readonly string brotherMachineID;
        private readonly IMachineLockRegistry machineLockRegistry;

        /// <summary>
        /// CreateClientHandler has to be static because it is evaluated in the base constructor
        /// call, before this instance exists.
        /// </summary>
        public BrotherHttpsClient(string brotherMachineID, IPAddress brotherMachineIP, IApplicationSettingsProvider settingsProvider, IMachineLockRegistry machineLockRegistry) : base(CreateClientHandler(settingsProvider))
        {
            // The trailing slash matters: without it, relative endpoints such as
            // "sewing/sewing.cgi" would replace the last path segment instead of being appended.
            BaseAddress = new Uri($"https://{brotherMachineIP}/");
            // The timeout covers every request from this client, including the file upload.
            Timeout = TimeSpan.FromMilliseconds(settingsProvider.HTTPTimeoutMs);

            this.brotherMachineID = brotherMachineID;
            this.machineLockRegistry = machineLockRegistry;
        }

        /// <summary>
        /// Obtain information via HTTP for the machine. The machine must be connected. If the
        /// request succeeds, the response is returned. Otherwise, an exception is raised.
        /// </summary>
        /// <exception cref="System.Exception">Anything actually, let's not be fussy</exception>
        public async Task<BrotherMachineGetInfoResponse> GetInfoAsync()
        {
            return await GetJSONResponseAsync<BrotherMachineGetInfoResponse>(INFO_ENDPOINT);
        }

        /// <summary>
        /// Obtain status via HTTP for the machine. The machine must be connected. If the
        /// request succeeds, the response is returned. Otherwise, an exception is raised.
        /// </summary>
        /// <exception cref="System.Exception">Anything actually, let's not be fussy</exception>
        public async Task<BrotherMachineGetStatusResponse> GetStatusAsync()
        {
            return await GetJSONResponseAsync<BrotherMachineGetStatusResponse>(STATUS_ENDPOINT);
        }

        /// <summary>
        /// Send a GET request to the given endpoint (showing the query results)
        /// </summary>
        private async Task<T> GetJSONResponseAsync<T>(string endpoint) where T : class
        {
            HttpResponseMessage response;
            try
            {
                // The lock covers only the request itself; disposing the value returned by
                // AcquireMachineLockAsync at the end of the using block releases it.
                using (await machineLockRegistry.AcquireMachineLockAsync(brotherMachineID))
                {
                    response = await GetAsync(endpoint);
                }
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is mapped here, and it becomes 503 with the original
                // message. A timeout surfaces as a cancellation exception and passes through
                // unchanged.
                throw new HttpException(HttpStatusCode.ServiceUnavailable, ex.Message);
            }

            if (!response.IsSuccessStatusCode)
            {
                // For example, a 404 reply becomes HttpException(NotFound, "Not Found").
                throw new HttpException(response.StatusCode, response.ReasonPhrase);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            catch (JsonException ex)
            {
                // The JSON error is kept as the inner exception, and the message names the
                // endpoint that failed.
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, $"Failed JSON deserialization for 'GET /{endpoint}' request", ex);
            }
        }

        /// <summary>
        /// Upload a .pes design file to the machine.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="filepath"/> was null or empty</exception>
        /// <exception cref="System.Exception">Anything else that the underlying call might throw</exception>
        public async Task UploadFileAsync(string filepath)
        {
            // Null and empty paths are rejected before any I/O; a whitespace-only path passes this
            // check and fails later when the file is read.
            if (String.IsNullOrEmpty(filepath))
            {
                throw new ArgumentException("Empty file path provided");
            }

            // This is a process-wide static setting, not one limited to this client.
            ServicePointManager.Expect100Continue = false;
            var boundary = "------------------------v0w54rZk8u3PNXR8yMIom6"; // Any random string

            var builder = new StringBuilder();
            // The multipart body is built by hand. Each line ends in CRLF, a blank line separates
            // a part's headers from its content, and this first part carries fixed form
            // parameters.
            builder.Append("--" + boundary + "\r\n");
            builder.Append("Content-Disposition: form-data; name=\"req_parameter\"\r\n");
            builder.Append("Content-Type: application/x-www-form-urlencoded\r\n");
            builder.Append("\r\n");
            builder.Append("req_sessionid=0&req_appid=23&req_appver=100&req_appstate=3\r\n");

            // Only the file name goes into the part header; for example, a path ending in
            // \designs\rose.pes sends "rose.pes".
            var filename = Path.GetFileName(filepath);
            builder.Append("--" + boundary + "\r\n");
            builder.Append("Content-Disposition: form-data; name=\"myfile\"; filename=\"" + filename + "\"\r\n");
            builder.Append("Content-Type: application/octet-stream\r\n");
            builder.Append("\r\n");

            // ASCII encoding turns any non-ASCII character in the file name into '?'.
            var headerBytes = Encoding.ASCII.GetBytes(builder.ToString());
            // The whole file is read into memory; a missing file throws here, before the machine
            // lock is taken.
            var fileBytes = File.ReadAllBytes(filepath);
            // The CRLF ends the file content, and the trailing "--" marks the closing boundary.
            var footerBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            // The payload is header, file and footer back to back. With a 200-byte header and a
            // 5000-byte file, the file occupies offsets 200–5199 and the footer starts at 5200.
            var payload = new byte[headerBytes.Length + fileBytes.Length + footerBytes.Length];

            Buffer.BlockCopy(headerBytes, 0, payload, 0, headerBytes.Length);
            Buffer.BlockCopy(fileBytes, 0, payload, headerBytes.Length, fileBytes.Length);
            Buffer.BlockCopy(footerBytes, 0, payload, headerBytes.Length + fileBytes.Length, footerBytes.Length);

            var request = new HttpRequestMessage(HttpMethod.Post, UPLOAD_ENDPOINT)
            {
                Content = new StreamContent(new MemoryStream(payload))
            };

            // This also turns off Expect: 100-continue on this request's own headers.
            request.Headers.ExpectContinue = false;
            // StreamContent carries no content type, so it is set here, and the boundary must
            // match the one written into the body.
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse($"multipart/form-data; boundary=" + boundary);

            HttpResponseMessage response;
            // The payload is built before the lock is taken, so the lock is held only while the
            // request is sent.
            using (await machineLockRegistry.AcquireMachineLockAsync(brotherMachineID))
            {
                response = await SendAsync(request);
            }

            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status is reported with the response's status code; on success
                // the response body is ignored.
                throw new HttpException(response.StatusCode, "Could not upload given file via 'POST /sewing/sewing.cgi'");
            }
        }

        private static HttpClientHandler CreateClientHandler(IApplicationSettingsProvider settingsProvider)
        {
            var handler = new HttpClientHandler();

            // When default proxy settings are in use, the handler keeps its default proxy
            // behaviour. Otherwise the settings decide whether to use a proxy at all.
            if (settingsProvider.UseDefaultProxySettings == false)
            {
                handler.UseProxy = settingsProvider.UseProxyServer;
                if (handler.UseProxy)
                {
                    // The proxy address is the settings' address and port joined with a colon, and
                    // the second argument makes local addresses bypass the proxy.
                    handler.Proxy = new WebProxy($"{settingsProvider.ProxyAddress}:{settingsProvider.ProxyPort}", true);
                }
            }

            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

            return handler;
        }
    }
}
