/*
 * Sends a device command over a serial port as one line of JSON and waits for a complete JSON
 * reply. Execute holds a per-port lock and runs MakeRequest through Retry with a 3 s interval,
 * ShouldNotRetry and a count of 3, then decodes the last reply into DeviceCommandResponse<T>. Each
 * attempt opens the port, subscribes Port_DataReceived, writes the serialized command and blocks
 * in WaitForResponse. The handler accumulates text in response and wakes the waiting thread
 * through Monitor.Pulse on responseLock. After the port is closed, HandleResponseErrors turns a
 * non-2xx Result in the reply into an HttpException.
 */
using ElmeTia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Model.DeviceAPI
{
    public abstract class DeviceSerialCommand : DeviceCommand
    {
        /// <summary>
        /// Static and keyed by COM port name, so every command instance in the process takes the
        /// same lock for a given port and two commands never write to that port at once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> DeviceLocks = new ConcurrentDictionary<string, object>();
        protected readonly IDeviceSerialConnection connection;

        public DeviceSerialCommand(IDeviceSerialConnection connection, string command, HttpMethod operation)
            : this(connection, command, operation, new {}) { }

        public DeviceSerialCommand(IDeviceSerialConnection connection, string command, HttpMethod operation, object body)
            : base(command, operation, body)
        {
            // A null connection fails here at construction with 503.
            this.connection = connection ?? throw new HttpException(System.Net.HttpStatusCode.ServiceUnavailable, "No serial connection available.");
        }

        /// <summary>
        /// Maximum wait for the complete reply after writing.
        /// </summary>
        private const int PortReadTimeoutMs = 10000;

        /// <summary>
        /// Guards response between the DataReceived handler thread and the waiting thread, and also
        /// serves as the monitor they signal on.
        /// </summary>
        private readonly object responseLock = new object();
        /// <summary>
        /// Accumulates reply text for the current attempt; it is cleared before each write and read
        /// by Execute after Retry returns.
        /// </summary>
        private string response = String.Empty;

        public override DeviceCommandResponse<T> Execute<T>(bool autoRelease = true)
        {
            // GetOrAdd may build a spare object on each call, but only the first object stored for
            // a port is ever locked.
            lock (DeviceLocks.GetOrAdd(connection.COMPort, new object()))
            {
                try
                {
                    Retry.Do(MakeRequest, TimeSpan.FromSeconds(3), ShouldNotRetry, 3);
                }
                catch (AggregateException ag)
                {
                    // Only the top level of the aggregate is unwrapped, and an empty aggregate is
                    // rethrown unchanged.
                    if (ag.InnerExceptions.Count > 0)
                    {
                        throw ag.InnerExceptions[0];
                    }
                    else
                    {
                        throw;
                    }
                }
                // Decodes the whole reply, Result and Body together, rather than the body alone,
                // so the Body of a 2xx reply is deserialized into T.
                return DecodeResponse<T>(response);
            }
        }

        public override async Task<DeviceCommandResponse<T>> ExecuteAsync<T>(bool autoRelease = true)
        {
            // Runs the locked, blocking Execute on a pool thread, which stays blocked while it
            // waits for the port lock and the reply.
            return await Task.Run(() => Execute<T>(autoRelease));
        }

        protected virtual DeviceCommandResponse<T> DecodeResponse<T>(string responseString) where T : class, new()
        {
            // Overridable so subclasses can decode differently; the base expects plain JSON with
            // Result and Body members.
            return JsonConvert.DeserializeObject<DeviceCommandResponse<T>>(responseString);
        }

        /// <summary>
        /// Hook that runs inside each attempt before serialization, so any change it makes to the
        /// command appears in the bytes written.
        /// </summary>
        protected virtual void EncryptRequest() { }

        private void MakeRequest()
        {
            try
            {
                // The nested usings dispose the event wrapper first, which detaches the handler
                // before the port itself is disposed.
                using (var port = new DeviceSerialPort(connection.COMPort))
                using (var dataReceivedEventWrapper = new SerialDataReceivedEventWrapper(port, Port_DataReceived))
                {
                    EncryptRequest();

                    byte[] bytes = Encoding.UTF8.GetBytes(this.ToJSONString());
                    lock (responseLock)
                    {
                        // Clearing under the lock discards text left by a previous attempt, so a
                        // retry does not append to an old reply.
                        response = String.Empty;
                    }
                    port.Write(bytes, 0, bytes.Length);

                    WaitForResponse();
                }
            }
            catch (TimeoutException e)
            {
                // Any TimeoutException from the block, including the one WaitForResponse throws
                // after 10 s, becomes a 408 HttpException.
                throw new HttpException(System.Net.HttpStatusCode.RequestTimeout, "Device serial request timed out", e);
            }

            // Runs after the port is closed. Because it throws from inside MakeRequest, Retry sees
            // device error statuses as well as transport failures.
            HandleResponseErrors();
        }

        private void HandleResponseErrors()
        {
            DeviceCommandResponse<object> deviceResponse = DecodeResponse<object>(response);
            // For a JSON object body, Body is a JToken, so ToString gives its JSON text; an empty
            // object gives {}, which EnsureSuccessCode leaves out of the message.
            string responseMsg = deviceResponse.Body.ToString();
            DeviceCommandResponse<object>.EnsureSuccessCode(deviceResponse.Result, responseMsg);
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Each event appends whatever bytes are buffered at that moment to response, then
            // Pulse wakes WaitForResponse.
            DeviceSerialPort port = sender as DeviceSerialPort;
            lock (responseLock)
            {
                response += port.ReadExisting();
                Monitor.Pulse(responseLock);
            }
        }

        private void WaitForResponse()
        {
            lock (responseLock)
            {
                // Wait releases responseLock while blocked, which lets the handler enter. It
                // returns false if no Pulse arrives within the remaining time of the 10 s.
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(PortReadTimeoutMs);
                // Each wake re-checks the whole accumulated text, since one chunk can hold only
                // part of the JSON. For example, {"Result":200, fails to parse and the loop waits
                // again; a later "Body":{}} completes it. The deadline is fixed once, so many
                // chunks never stretch the wait past 10 s.
                while (!IsCompleteResponse(response))
                {
                    int remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (remaining <= 0 || !Monitor.Wait(responseLock, remaining))
                    {
                        throw new TimeoutException("Reading response from serial port timed out.");
                    }
                }
            }
        }

        private static bool IsCompleteResponse(string text)
        {
            // The text counts as complete once it parses as JSON; empty or whitespace text counts
            // as incomplete, and a JsonReaderException means more is still to come.
            if (String.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        protected override string ToJSONString()
        {
            // Serializes the whole command object, not just Body as the HTTP commands do, on a
            // single line, and appends a newline after it.
            return JsonConvert.SerializeObject(this, Formatting.None)+'\n';
        }

    }

    /// <summary>
    /// Ties the DataReceived subscription to a using block: the constructor subscribes the handler
    /// and Dispose removes it.
    /// </summary>
    public class SerialDataReceivedEventWrapper : IDisposable
    {
        private readonly DeviceSerialPort port;
        private readonly SerialDataReceivedEventHandler handler;

        public SerialDataReceivedEventWrapper(DeviceSerialPort port, SerialDataReceivedEventHandler handler)
        {
            this.port = port;
            this.handler = handler;
            port.DataReceived += this.handler;
        }

        public void Dispose()
        {
            port.DataReceived -= handler;
        }
    }
}
