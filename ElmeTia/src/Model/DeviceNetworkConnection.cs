/*
 * Holds what is needed to reach a device over the network: its address, Basic-auth password and
 * expected HTTPS certificate. The ports are fixed at 3000 for plain requests and 8443 for secure
 * ones.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace ElmeTia.Model {
	public class DeviceNetworkConnection {
		public string IPAddress { get; }
		public int APIPort => 3000;
		public int SecureAPIPort => 8443; 
		public string BasicAuthPassword { get; }
		public X509Certificate2 HTTPSCertificate { get; }		

		public DeviceNetworkConnection(string ipAddress, string basicAuthPassword, X509Certificate2 httpsCert) {
			// A null or empty address or password throws ArgumentException, and a null certificate
			// throws ArgumentNullException.
			if (string.IsNullOrEmpty(ipAddress)) {
				throw new ArgumentException(nameof(ipAddress));
			}
			if (string.IsNullOrEmpty(basicAuthPassword)) {
				throw new ArgumentException(nameof(basicAuthPassword));
			}
			IPAddress = ipAddress;
			BasicAuthPassword = basicAuthPassword;
			HTTPSCertificate = httpsCert ?? throw new ArgumentNullException(nameof(httpsCert));
		}
	}
}
