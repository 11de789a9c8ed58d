/*
 * Contracts for device HTTP clients. The factory creates a client with or without a given network
 * connection and takes it back through Destroy.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
    public interface IDeviceHttpClientFactory
    {
        T Create<T>() where T : IDeviceHttpClient;
        T Create<T>(DeviceNetworkConnection connection) where T : IDeviceHttpClient;
        void Destroy(IDeviceHttpClient client);
    }

    public interface IDeviceHttpClient : IDisposable
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
