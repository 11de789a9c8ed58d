/*
 * Base for device commands that are sent as JSON, with command, operation and body written in that
 * order. The constructors accept only GET, POST, PUT and DELETE and reject a null command or body,
 * so every instance carries all three values. Subclasses supply execution and serialization, and
 * the non-generic Execute overloads forward to the generic ones with object as the response type.
 * ShouldNotRetry sorts exceptions into those a retry loop should give up on and those it may
 * retry.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ElmeTia.Model.DeviceAPI
{
    public abstract class DeviceCommand : IDeviceCommand
    {
        [JsonProperty(PropertyName = "command", Order = 1)]

        public string Command { get; }

        [JsonIgnore]

        public HttpMethod Operation { get; private set; }

        /// <summary>
        /// Serialized in place of Operation, which is ignored by JSON; HttpMethod.Put, for example,
        /// is written as PUT.
        /// </summary>
        [JsonProperty(PropertyName = "operation", Order = 2)]

        private string OperationString { get => this.Operation.ToString(); }

        [JsonProperty(PropertyName = "body", Order = 3)]

        public object Body { get; set; }

        public DeviceCommand(string command, HttpMethod operation, object body)
        {
            // Compared through HttpMethod's equality operators, so any other verb, such as HEAD or
            // PATCH, throws ArgumentException before any property is set.
            if (operation != HttpMethod.Get
                && operation != HttpMethod.Post
                && operation != HttpMethod.Put
                && operation != HttpMethod.Delete)
            {
                throw new ArgumentException("Invalid http method provided.");
            }

            Command = command ?? throw new ArgumentNullException(nameof(command));
            Operation = operation ?? throw new ArgumentNullException(nameof(operation));
            Body = body ?? throw new ArgumentNullException(nameof(body));
        }

        /// <summary>
        /// The empty object serializes as {}, so Body is never null.
        /// </summary>
        public DeviceCommand(string command, HttpMethod operation)
           : this(command, operation, new object())
        {
        }

        public DeviceCommandResponse<object> Execute(bool autoRelease = true)
        {
            return Execute<object>(autoRelease);
        }

        public async Task<DeviceCommandResponse<object>> ExecuteAsync(bool autoRelease = true)
        {
            return await ExecuteAsync<object>(autoRelease);
        }

        public abstract DeviceCommandResponse<T> Execute<T>(bool autoRelease = true) where T : class, new();

        public abstract Task<DeviceCommandResponse<T>> ExecuteAsync<T>(bool autoRelease = true) where T : class, new();

        protected abstract string ToJSONString();

        /// <summary>
        /// Returns true for the six listed HTTP statuses, for CryptographicException and for
        /// LicensingException. Any other HttpException status, for example 500, and every other
        /// exception type give false.
        /// </summary>
        public static bool ShouldNotRetry(Exception ex)
        {
            if (ex is HttpException httpException)
            {
                // Handle http errors.
                return
                        httpException.StatusCode == (HttpStatusCode)HttpStatusCodeEx.UnprocessableEntity
                     || httpException.StatusCode == (HttpStatusCode)HttpStatusCodeEx.TooEarly
                     || httpException.StatusCode == HttpStatusCode.BadRequest
                     || httpException.StatusCode == HttpStatusCode.NotFound
                     || httpException.StatusCode == HttpStatusCode.Forbidden
                     || httpException.StatusCode == HttpStatusCode.RequestTimeout;
            }

            if (ex is CryptographicException)
            {
                return true;
            }

            // Whatever causes this is not recoverable, we should give up
            if (ex is LicensingException)
            {
                return true;
            }

            return false;
        }
    }
}
