/*
 * Sends a device command over HTTP and turns the reply into a DeviceCommandResponse<T>. Execute
 * and ExecuteAsync hand MakeRequest or MakeRequestAsync to Retry together with a 3 s interval, the
 * ShouldNotRetry check and a count of 3. They then unwrap an AggregateException so the caller sees
 * its first inner exception. Each attempt gets a client from GetHttpClient and sends the request
 * from GetHttpRequest to api/<Command>. It maps transport failures to HttpExceptions, rejects
 * non-2xx statuses and deserializes the reply text into T, while subclasses change the client type
 * or add a JSON body by overriding those two virtual methods.
 */
using ElmeTia.Utilities;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElmeTia.Model.DeviceAPI
{
    public abstract class DeviceHTTPCommand : DeviceCommand
    {
        /// <summary>
        /// Creates a client for each attempt and destroys it after a successful read.
        /// </summary>
        protected readonly IDeviceHttpClientFactory httpClientFactory;
        /// <summary>
        /// Not readonly, so DeviceHTTPSCommand can assign it again in its own constructor.
        /// </summary>
        protected DeviceNetworkConnection connection;

        public DeviceHTTPCommand(DeviceNetworkConnection connection, string command, HttpMethod operation, IDeviceHttpClientFactory httpClientFactory)
            : this(connection, command, operation, new {}, httpClientFactory) { }

        public DeviceHTTPCommand(DeviceNetworkConnection connection, string command, HttpMethod operation, object body, IDeviceHttpClientFactory httpClientFactory)
            : base(command, operation, body)
        {
            // A null connection fails here at construction with 503, before any request is
            // attempted.
            this.connection = connection ?? throw new HttpException(HttpStatusCode.ServiceUnavailable, "No network connection available.");

            this.httpClientFactory = httpClientFactory;
        }

        public override async Task<DeviceCommandResponse<T>> ExecuteAsync<T>(bool autoRelease = true)
        {
            try
            {
                return await Retry.DoAsync<DeviceCommandResponse<T>>(MakeRequestAsync<T>, TimeSpan.FromSeconds(3), ShouldNotRetry, 3);
            }
            catch (AggregateException ag)
            {
                // Flatten pulls nested aggregates into one list, so InnerExceptions[0] is the
                // first real exception, such as an HttpException thrown by MakeRequestAsync.
                var ex = ag.Flatten();
                if (ex.InnerExceptions.Count > 0)
                {
                    throw ex.InnerExceptions[0];
                }
                else
                {
                    throw ex;
                }
            }
        }

        public override DeviceCommandResponse<T> Execute<T>(bool autoRelease = true)
        {
            try
            {
                // Same retry and unwrapping as ExecuteAsync, but each attempt blocks on .Result.
                return Retry.Do<DeviceCommandResponse<T>>(MakeRequest<T>, TimeSpan.FromSeconds(3), ShouldNotRetry, 3); ;
            }
            catch (AggregateException ag)
            {
                var ex = ag.Flatten();
                if (ex.InnerExceptions.Count > 0)
                {
                    throw ex.InnerExceptions[0];
                }
                else
                {
                    throw ex;
                }
            }
        }

        private DeviceCommandResponse<T> MakeRequest<T>() where T : class, new()
        {
            IDeviceHttpClient client = GetHttpClient();

            HttpResponseMessage response;
            try
            {
                // Blocking on .Result wraps failures in AggregateException, which is why the
                // filter below also checks for that type.
                response = client.SendAsync(GetHttpRequest()).Result;
            }
            catch (TaskCanceledException)
            {
                throw new HttpException(HttpStatusCode.RequestTimeout, "Device request timed out.");
            }
            catch (Exception ex) when ((ex is AggregateException && (ex.InnermostException() is TaskCanceledException || ex.InnermostException() is System.Net.Sockets.SocketException)) ||
               (ex is HttpRequestException && ex.InnermostException() is System.Net.Sockets.SocketException))
            {
                // Timeouts and socket failures, whether bare or wrapped, all become 408 with the
                // innermost exception kept as the cause; for example, an AggregateException around
                // a SocketException lands here.
                throw new HttpException(HttpStatusCode.RequestTimeout, "Device request timed out.", ex.InnermostException());
            }
            catch (Exception ex)
            {
                // Any other failure becomes 400 carrying the innermost exception's message.
                throw new HttpException(HttpStatusCode.BadRequest, ex.InnermostException().Message, ex.InnermostException());
            }
            // A non-2xx status throws here with only the status text; the reply body is neither
            // read nor attached as detail.
            DeviceCommandResponse.EnsureSuccessCode(response.StatusCode);
            string str = response.Content.ReadAsStringAsync().Result;

            httpClientFactory.Destroy(client);

            // The reply text is deserialized into T, so T has to match the JSON the endpoint
            // returns.
            return new DeviceCommandResponse<T>(response.StatusCode, str);
        }

        private async Task<DeviceCommandResponse<T>> MakeRequestAsync<T>() where T : class, new()
        {
            IDeviceHttpClient client = GetHttpClient();

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(GetHttpRequest());
            }
            catch (TaskCanceledException)
            {
                throw new HttpException(HttpStatusCode.RequestTimeout, "Device request timed out.");
            }
            catch (Exception ex) when ((ex is AggregateException && ex.InnermostException() is TaskCanceledException) ||
                (ex is HttpRequestException && ex.InnermostException() is System.Net.Sockets.SocketException))
            {
                // Unlike MakeRequest, an AggregateException maps to 408 here only when its
                // innermost exception is a TaskCanceledException; an awaited SocketException
                // arrives inside HttpRequestException, which the second clause covers.
                throw new HttpException(HttpStatusCode.RequestTimeout, "Device request timed out.", ex.InnermostException());
            }
            catch (Exception ex)
            {
                throw new HttpException(HttpStatusCode.BadRequest, ex.InnermostException().Message, ex.InnermostException());
            }
            DeviceCommandResponse.EnsureSuccessCode(response.StatusCode);
            string str =  await response.Content.ReadAsStringAsync();

            httpClientFactory.Destroy(client);
            
            return new DeviceCommandResponse<T>(response.StatusCode, str);
        }

        protected virtual IDeviceHttpClient GetHttpClient()
        {
            // Returns a plain-HTTP client for the connection; DeviceHTTPSCommand overrides this to
            // use DeviceHttpsClient instead.
            return httpClientFactory.Create<DeviceHttpClient>(connection);
        }

        protected override string ToJSONString()
        {
            // Serializes only Body, indented; the Put and Post subclasses send this text as the
            // request content.
            return JsonConvert.SerializeObject(Body, Formatting.Indented);
        }

        protected virtual HttpRequestMessage GetHttpRequest()
        {
            // Builds the relative URI api/<Command> with no content; GET and DELETE commands use
            // it as is.
            return new HttpRequestMessage(Operation, $"api/{Command}");
        }
    }
}
