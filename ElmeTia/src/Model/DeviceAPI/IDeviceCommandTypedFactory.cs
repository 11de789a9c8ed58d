namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// Implemented by the container (typed factory). Parameter names must equal the command
    /// constructors' parameter names, since the container matches arguments by name.
    /// </summary>
    public interface IDeviceCommandTypedFactory
    {
        T Create<T>(IDeviceSerialConnection connection, string command) where T : IDeviceCommand;

        T Create<T>(IDeviceSerialConnection connection, string command, object body) where T : IDeviceCommand;

        T Create<T>(DeviceNetworkConnection connection, string command) where T : IDeviceCommand;

        T Create<T>(DeviceNetworkConnection connection, string command, object body) where T : IDeviceCommand;

        /// <summary>
        /// Returns the concrete type: commands are registered as themselves, and the container
        /// picks the component from the return type.
        /// </summary>
        DeviceSerialGetSessionKeyCommand CreateGetSessionKeyCommand(IDeviceSerialConnection connection, string deviceID);

        void Destroy(IDeviceCommand command);
    }
}
