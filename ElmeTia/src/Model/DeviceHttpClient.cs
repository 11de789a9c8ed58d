using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace ElmeTia.Model {
	/// <summary>
	/// Handles asynchronous HTTP communication with a device. The client uses
	/// the timeout specified by the application settings provider.
	/// </summary>
	/// <remarks>Overrides the default API port of 80 with the API port 3000.</remarks>
	public class DeviceHttpClient : HttpClient, IDeviceHttpClient {

		public DeviceHttpClient(DeviceNetworkConnection connection, IApplicationSettingsProvider settingsProvider)
			: this(
				  CreateClientHandler(settingsProvider),
				  new Uri(string.Format("http://{0}:{1}/", connection.IPAddress, connection.APIPort)),
				  settingsProvider
			      ) { }

		public DeviceHttpClient(Uri baseAddress, IApplicationSettingsProvider settingsProvider) : this(CreateClientHandler(settingsProvider), baseAddress, settingsProvider) { }

		/// <summary>
		/// This overload sets no base address and no Accept header. Only the handler-based
		/// constructor adds them.
		/// </summary>
		public DeviceHttpClient(IApplicationSettingsProvider settingsProvider) : base(CreateClientHandler(settingsProvider)) {
			Timeout = TimeSpan.FromMilliseconds(settingsProvider.HTTPTimeoutMs);
		}

		public DeviceHttpClient(HttpMessageHandler handler, Uri baseAddress, IApplicationSettingsProvider settingsProvider) : base(handler) {
			BaseAddress = baseAddress;
			Timeout = TimeSpan.FromMilliseconds(settingsProvider.HTTPTimeoutMs);

			// Only return response with application/json MIME type
			DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		}

		/// <summary>
		/// Configures the proxy if enabled.
		/// </summary>
		/// <param name="settingsProvider"></param>
		private static HttpClientHandler CreateClientHandler(IApplicationSettingsProvider settingsProvider) {
			HttpClientHandler clientHandler = new HttpClientHandler();

			// With default proxy settings the handler is left unchanged. The second WebProxy
			// argument bypasses the proxy for local addresses.
			if (!settingsProvider.UseDefaultProxySettings) {
				clientHandler.UseProxy = settingsProvider.UseProxyServer;
				if (clientHandler.UseProxy) {
					// Example: address "proxyhost" and port 8080 give "proxyhost:8080".
					var proxyUrl = $"{settingsProvider.ProxyAddress}:{settingsProvider.ProxyPort}";
					clientHandler.Proxy = new WebProxy(proxyUrl, true);
				}
			}

			return clientHandler;
		}

		Task<HttpResponseMessage> IDeviceHttpClient.SendAsync(HttpRequestMessage request) {
			// Forwards with no cancellation token, so only Timeout bounds the request.
			return SendAsync(request);
		}
	}
}
