using System.IO.Ports;
using System.Text;

namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// The device's USB serial port, opened on construction and closed on Dispose.
    /// </summary>
    public class DeviceSerialPort : SerialPort
    {
        public DeviceSerialPort(string portName) : base(portName, 115200, Parity.None, 8, StopBits.One)
        {
            Encoding = Encoding.UTF8;
            Open();
        }
    }
}
