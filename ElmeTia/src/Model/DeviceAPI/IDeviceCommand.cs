using System.Threading.Tasks;

namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// A command for one device endpoint. autoRelease must stay the first parameter of every
    /// Execute method: the release interceptor reads it by position.
    /// </summary>
    public interface IDeviceCommand
    {
        DeviceCommandResponse<object> Execute(bool autoRelease = true);

        Task<DeviceCommandResponse<object>> ExecuteAsync(bool autoRelease = true);

        /// <summary>
        /// The reply body is deserialized into T.
        /// </summary>
        DeviceCommandResponse<T> Execute<T>(bool autoRelease = true) where T : class, new();

        Task<DeviceCommandResponse<T>> ExecuteAsync<T>(bool autoRelease = true) where T : class, new();
    }
}
