/*
 * Serial GET command with an empty body; it inherits DeviceSerialCommand without overriding
 * EncryptRequest or DecodeResponse.
 */
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceSerialGetCommand : DeviceSerialCommand
    {
        public DeviceSerialGetCommand(IDeviceSerialConnection connection, string command)
            : base(connection, command, HttpMethod.Get)
        {
        }
    }
}
