/*
 * Creates a device serial connection for the given COM port name.
 */
namespace ElmeTia.Model {
    public class ConnectionFactory : IConnectionFactory {
        public IDeviceSerialConnection CreateSerialConnection(string COMPort) {
			return new DeviceSerialConnection(COMPort);
		}
    }
}
