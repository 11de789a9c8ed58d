/*
 * Sends device API requests over HTTPS to the device's secure port through an inner
 * DeviceHttpClient. That client carries a Basic authorization header and uses a handler that
 * accepts a server certificate only when its thumbprint equals the certificate stored on the
 * connection. Dispose releases the inner client, and with it the handler it was given.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;
using ElmeTia.Logging;

namespace ElmeTia.Model {
	public class DeviceHttpsClient : IDeviceHttpClient {
		private readonly DeviceNetworkConnection connection;
		private readonly DeviceHttpClient client;

		public DeviceHttpsClient(DeviceNetworkConnection connection, IApplicationSettingsProvider settingsProvider, IDeviceProdDiff prodDiff) {
			// The connection has to be assigned before the handler is built on the next line,
			// because the certificate callback reads it.
			this.connection = connection;
			client = new DeviceHttpClient(CreateClientHandler(settingsProvider),
				new Uri($"https://{connection.IPAddress}:{connection.SecureAPIPort}/"),
				settingsProvider);

			// The username and the connection's password are joined by a colon, UTF-8 encoded and
			// then Base64 encoded, as the HTTP Basic scheme expects.
			var byteArray = System.Text.Encoding.UTF8.GetBytes(prodDiff.DeviceBasicAuthUsername + ":" + connection.BasicAuthPassword);
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
		}

		public void Dispose() {
			client.Dispose();
		}

		public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) {
			return client.SendAsync(request);
		}

		private HttpClientHandler CreateClientHandler(IApplicationSettingsProvider settingsProvider) {
			HttpClientHandler clientHandler = new HttpClientHandler();

			// Used to compare the machines https cert with the one we think it should be. If they don't match - reject
			clientHandler.ServerCertificateCustomValidationCallback += ServerCertificateValidator;

			// With default proxy settings the handler's own defaults are kept. Otherwise the proxy
			// flag and address come from settings, and the true argument makes local addresses
			// bypass the proxy.
			if (!settingsProvider.UseDefaultProxySettings) {
				clientHandler.UseProxy = settingsProvider.UseProxyServer;
				if (clientHandler.UseProxy) {
					clientHandler.Proxy = new WebProxy($"{settingsProvider.ProxyAddress}:{settingsProvider.ProxyPort}", true);
				}
			}

			return clientHandler;
		}

		private bool ServerCertificateValidator(HttpRequestMessage message, X509Certificate2 serverCert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) {
			try {
				// The certificate is accepted only when the two thumbprint strings are equal. A
				// LicensingException raised during the check rejects the certificate instead of
				// failing the request with that exception.
				return serverCert.Thumbprint == connection.HTTPSCertificate.Thumbprint;
			} catch(LicensingException) {
				return false;
			}
		}
	}
}
