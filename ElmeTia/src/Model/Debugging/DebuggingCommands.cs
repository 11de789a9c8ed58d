using ElmeTia.Model.DeviceAPI;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;

namespace ElmeTia.Model.Debugging
{
	/// <summary>
	/// Used to test a specific device command. Intended for debugging.
	/// Useful for testing incorrectly formatted commands.
	/// </summary>
	public class DeviceHTTPSTestCommand : DeviceHTTPSCommand
	{
		// Body string with line endings normalized to \n.
		private readonly string bodyStr;

		/// <summary>
		/// body must not be null, since Replace is called on it.
		/// </summary>
		public DeviceHTTPSTestCommand(
			DeviceNetworkConnection connection, string command, string body, HttpMethod method, IDeviceHttpClientFactory httpClientFactory)
			: base(connection, command, method, new object(), httpClientFactory)
		{
			bodyStr = body.Replace("\r\n", "\n");
		}

		protected override string ToJSONString() => bodyStr ?? string.Empty;

		protected override HttpRequestMessage GetHttpRequest()
		{
			if (Operation == HttpMethod.Put || Operation == HttpMethod.Post)
			{
				// PUT and POST send the raw string under "api/" as JSON. Other methods use the
				// base request unchanged.
				HttpRequestMessage request = new HttpRequestMessage(Operation, "api/" + Command);
				request.Content = new StringContent(ToJSONString(), Encoding.UTF8, "application/json");
				return request;
			}
			return base.GetHttpRequest();
		}
	}

	/// <summary>
	/// Used to test a specific device command. Intended for debugging.
	/// Useful for testing incorrectly formatted commands.
	/// </summary>
	public class DeviceSerialTestCommand : DeviceSerialEncryptedCommand
	{
		public readonly string BodyStr;

		public DeviceSerialTestCommand(IDeviceSerialConnection connection, string command, string body, HttpMethod method) : base(connection, command, method, new object())
		{
			// This fixes any weird formatting debugging strings have for the serial protocol.
			BodyStr = body.Replace(Environment.NewLine, string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty);
		}

		protected override string ToJSONString()
		{
			// Adds a second newline after the one the converter already writes.
			return JsonConvert.SerializeObject(this, new SerialCommandEncryptedBodyConverter()) + "\n";
		}

		protected override void EncryptRequest()
		{
			// Encrypts BodyStr, not Body, which is only an empty object here.
			EncryptedBody = EncryptBody(BodyStr);
		}
	}
}
