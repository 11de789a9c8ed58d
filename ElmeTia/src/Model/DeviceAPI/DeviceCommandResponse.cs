/*
 * Holds a device reply as a status code plus a body of type T, and turns non-2xx codes into
 * HttpExceptions with a readable message. A reply is built either from an object or by
 * deserializing JSON text into T with Newtonsoft. EnsureSuccessCode uses IsSuccessCode to decide
 * whether to throw and GetStatusCodeMessage to word the failure. The non-generic subclass fixes T
 * to object.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// T must be a class with a parameterless constructor so that Body can start as an empty
    /// instance.
    /// </summary>
    public class DeviceCommandResponse<T> where T : class, new()
    {
        public HttpStatusCode Result;
        /// <summary>
        /// Starts as new T(), so a response from the parameterless constructor has a non-null Body.
        /// </summary>
        public T Body = new T();

        public DeviceCommandResponse() { }

        public DeviceCommandResponse(HttpStatusCode result, T body)
        {
            Result = result;
            Body = body;
        }

        public DeviceCommandResponse(HttpStatusCode result, string bodyStr)
        {
            Result = result;
            // bodyStr holds only the body, not a whole Result-and-Body reply; the status comes
            // from result.
            Body = JsonConvert.DeserializeObject<T>(bodyStr);
        }

        public string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// For a 2xx code nothing happens. Otherwise the message starts with the status text and
        /// adds errorMessage on a new line, unless it is empty or just {} after trimming. For
        /// example, 404 with {} throws 404: Command not found., while 400 with bad field throws
        /// 400: Bad Request. followed by a newline and bad field.
        /// </summary>
        public static void EnsureSuccessCode(HttpStatusCode code, string errorMessage = null)
        {
            if (!IsSuccessCode(code))
            {
                var errorMsg = GetStatusCodeMessage(code);
                if (!string.IsNullOrEmpty(errorMessage) && errorMessage.Trim() != "{}")
                {
                    errorMsg += $"\n{errorMessage}";
                }
                throw new HttpException(code, errorMsg);
            }
        }

        public static bool IsSuccessCode(HttpStatusCode code)
        {
            // The range 200 to 299 is inclusive, so 204 passes and 300 fails.
            return (int)code >= 200 && (int)code <= 299;
        }

        /// <summary>
        /// Codes not listed fall to the default text; for example, 503 gives 503 HTTP status code
        /// received.
        /// </summary>
        private static string GetStatusCodeMessage(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.OK:
                    return $"{(int)code}: Success.";
                case HttpStatusCode.Created:
                    return $"{(int)code}: Created.";
                case HttpStatusCode.Accepted:
                    return $"{(int)code}: Accepted.";
                case HttpStatusCode.BadRequest:
                    return $"{(int)code}: Bad Request.";
                case HttpStatusCode.NotFound:
                    return $"{(int)code}: Command not found.";
                case HttpStatusCode.Forbidden:
                    return $"{(int)code}: Authorization error. The encrypted portion of the message was not able to be decrypted by the device.";
                case HttpStatusCode.InternalServerError:
                    return $"{(int)code}: Internal server error.";
                // TooEarly and UnprocessableEntity come from HttpStatusCodeEx and are cast to
                // HttpStatusCode so they can serve as switch cases.
                case (HttpStatusCode)HttpStatusCodeEx.TooEarly:
                    return $"{(int)code}: Too Early. Target is not ready to serve the request.";
                case (HttpStatusCode)HttpStatusCodeEx.UnprocessableEntity:
                    return $"{(int)code}: Unprocessable Entity. There is something wrong with the data in the request.";
                default:
                    return $"{(int)code} HTTP status code received.";
            }
        }
    }

    /// <summary>
    /// Fixes T to object; Newtonsoft parses a JSON object body into a JObject, so Body.ToString
    /// yields JSON text.
    /// </summary>
    public class DeviceCommandResponse : DeviceCommandResponse<object>
    {
        public DeviceCommandResponse() { }

        public DeviceCommandResponse(HttpStatusCode result, object body)
            : base(result, body) { }

        public DeviceCommandResponse(HttpStatusCode result, string body)
            : base(result, body){ }
    }
}
