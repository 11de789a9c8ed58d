using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Security;
using Newtonsoft.Json;

namespace ElmeTia.Model.DeviceAPI
{
	/// <summary>
	/// Device command which uses Serial encrypted communications.
	/// Not recommended for use in Happy or Brother machine classes.
	/// </summary>
	public abstract class DeviceSerialEncryptedCommand : DeviceSerialCommand
	{
		#region Properties

		/// <summary>
		/// Set when converting the request to a JSON-encoded byte array.
		/// Should be used to catch debugging information.
		/// </summary>
		public byte[] EncryptedBody { get; protected set; }

		/// <summary>
		/// The raw bytes of the Initialization Vector, if set.
		/// </summary>
		public byte[] InitializationVectorBytes { get; private set; }

		/// <summary>
		/// Read from the connection on every use, so a key set on the connection after construction
		/// still applies to the next encrypt or decrypt.
		/// </summary>
		private byte[] SessionKey => connection.CommunicationSessionKey;

		#endregion

		#region Construction

		/// <summary>
		/// With no body, a bare object is used, which serializes to "{}".
		/// </summary>
		public DeviceSerialEncryptedCommand(IDeviceSerialConnection connection, string command, HttpMethod operation) : this(connection, command, operation, new object())
		{
		}

		/// <param name="body">This is a potential source of the JsonSerializationException exceptions when the body of the command has anonymous types or type arguments e.g. object</param>
		public DeviceSerialEncryptedCommand(IDeviceSerialConnection connection, string command, HttpMethod operation, object body) : base(connection, command, operation, body)
		{
			// Both stay null until EncryptRequest runs. The converter tolerates a null IV, but it
			// throws on a null EncryptedBody, so encryption must come before ToJSONString.
			InitializationVectorBytes = null;
			EncryptedBody = null;
		}

		#endregion

		protected override string ToJSONString()
		{
			// The converter writes only command, operation and encryptedBody, so Body reaches the
			// wire only in encrypted form.
			return JsonConvert.SerializeObject(this, new SerialCommandEncryptedBodyConverter());
		}

		protected override DeviceCommandResponse<T> DecodeResponse<T>(string responseString)
		{
			var encryptedResponse = JsonConvert.DeserializeObject<EncryptedDeviceCommandResponse>(responseString);
			// Both data and iv must be Base64. A missing field throws before decryption starts,
			// and the same session key is used in both directions.
			string plainText = AesDecrypt(Convert.FromBase64String(encryptedResponse.EncryptedBody.data), Convert.FromBase64String(encryptedResponse.EncryptedBody.iv));
			// Result comes from the plain envelope. Only the decrypted text is handed on for T.
			return new DeviceCommandResponse<T>(encryptedResponse.Result, plainText);
		}

		/// <summary>
		/// Used to encrypt the JSON string as bytes.
		/// </summary>
		/// <param name="plainText"></param>
		/// <returns>the encrypted bytes</returns>
		protected virtual byte[] EncryptBody(string plainText)
		{
			// Checked before building the cipher, so a command sent before a session key exists
			// fails with this message rather than an Aes key error.
			if (SessionKey == null)
			{
				throw new InvalidOperationException("Serial device has no session key. Command cannot execute.");
			}

			(byte[] encryptedBytes, byte[] iv) = AesEncrypt(plainText);

			// Kept so the converter can send the IV next to the ciphertext. It changes on every
			// call.
			InitializationVectorBytes = iv;
			return encryptedBytes;
		}

		/// <summary>
		/// Sets the encryptedBody property.
		/// </summary>
		protected override void EncryptRequest()
		{
			// Serialized unindented, and this exact text is what gets encrypted.
			EncryptedBody = EncryptBody(JsonConvert.SerializeObject(Body, Formatting.None));
		}

		private string AesDecrypt(byte[] encryptedBytes, byte[] iv)
		{
			using (Aes provider = CreateAESProvider())
			{
				provider.IV = iv;
				// The decryptor takes the provider's IV, so the IV must be assigned first. A wrong
				// key or IV usually surfaces as a padding CryptographicException.
				using (ICryptoTransform decryptor = provider.CreateDecryptor(provider.Key, provider.IV))
				{
					using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					using (StreamReader srDecrypt = new StreamReader(csDecrypt))
					{
						return srDecrypt.ReadToEnd();
					}
				}
			}
		}

		private (byte[] data, byte[] iv) AesEncrypt(string plainText)
		{
			using (Aes provider = CreateAESProvider())
			{
				// A fresh random IV for each message, so no IV is reused under one session key.
				provider.GenerateIV();
				using (ICryptoTransform encryptor = provider.CreateEncryptor(provider.Key, provider.IV))
				{
					using (MemoryStream msEncrypt = new MemoryStream())
					{
						using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
						{
							swEncrypt.Write(plainText);
						}
						// Read only after the inner usings close, because disposing the
						// CryptoStream writes the final padded block. ToArray still works on the
						// closed MemoryStream.
						return (msEncrypt.ToArray(), provider.IV);
					}
				}
			}
		}

		/// <summary>
		/// The session key must be 16, 24 or 32 bytes or the Key setter throws. Padding stays the
		/// Aes default, PKCS7.
		/// </summary>
		private Aes CreateAESProvider()
		{
			Aes provider = Aes.Create();
			provider.Key = SessionKey;
			provider.Mode = CipherMode.CBC;
			return provider;
		}
	}

	/// <summary>
	/// Writes a DeviceSerialEncryptedCommand as a single-line JSON object carrying its encrypted body.
	/// </summary>
	public class SerialCommandEncryptedBodyConverter : JsonConverter
	{
		/// <summary>
		/// Also matches every subclass, including the session key and test commands.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return typeof(DeviceSerialEncryptedCommand).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new InvalidOperationException("JSON reading not supported");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var obj = value as DeviceSerialEncryptedCommand;
			if (obj == null) throw new ArgumentException("SerialCommandEncryptedBodyConverter can only write a DeviceSerialEncryptedCommand");

			// Forced to one line so the only newline is the terminator written at the end.
			writer.Formatting = Formatting.None;
			writer.WriteStartObject();

			writer.WritePropertyName("command");
			writer.WriteValue(obj.Command);
			writer.WritePropertyName("operation");
			writer.WriteValue(obj.Operation.ToString());

			writer.WritePropertyName("encryptedBody");
			writer.WriteStartObject();
			writer.WritePropertyName("iv");
			// Empty string when no IV was set, as with the session key command, whose body is not
			// AES-encrypted.
			writer.WriteValue(obj.InitializationVectorBytes == null ? string.Empty : Convert.ToBase64String(obj.InitializationVectorBytes));
			writer.WritePropertyName("data");
			// Written raw with hand-added quotes, which works because Base64 never needs escaping.
			writer.WriteRawValue("\"" + Convert.ToBase64String(obj.EncryptedBody) + "\"");
			writer.WriteEndObject();

			writer.WriteEndObject();
			writer.WriteRaw("\n");
		}
	}

	/// <summary>
	/// DeviceSerialEncrytpedCommand subclass used for performing HTTP PUT operations via the device TCP interface.
	/// </summary>
	public class DeviceSerialEncryptedPutCommand : DeviceSerialEncryptedCommand
	{
		public DeviceSerialEncryptedPutCommand(IDeviceSerialConnection connection, string command, object body) : base(connection, command, HttpMethod.Put, body)
		{ }
	}

	/// <summary>
	/// DeviceSerialEncrytpedCommand subclass used for performing HTTP POST operations via the device TCP interface.
	/// </summary>
	public class DeviceSerialEncryptedPostCommand : DeviceSerialEncryptedCommand
	{
		public DeviceSerialEncryptedPostCommand(IDeviceSerialConnection connection, string command, object body) : base(connection, command, HttpMethod.Post, body)
		{ }
	}

	/// <summary>
	/// DeviceSerialEncrytpedCommand subclass used for performing HTTP GET operations via the device TCP interface.
	/// </summary>
	public class DeviceSerialEncryptedGetCommand : DeviceSerialEncryptedCommand
	{
		public DeviceSerialEncryptedGetCommand(IDeviceSerialConnection connection, string command) : base(connection, command, HttpMethod.Get)
		{ }
	}

	/// <summary>
	/// DeviceSerialEncrytpedCommand subclass used for performing HTTP DELETE operations via the device TCP interface.
	/// </summary>
	public class DeviceSerialEncryptedDeleteCommand : DeviceSerialEncryptedCommand
	{
		public DeviceSerialEncryptedDeleteCommand(IDeviceSerialConnection connection, string command) : base(connection, command, HttpMethod.Delete)
		{ }
	}

	/// <summary>
	/// Fetches the session key. No key exists yet, so the body is encrypted and the response
	/// decrypted through the interop interface instead of AES.
	/// </summary>
	public class DeviceSerialGetSessionKeyCommand : DeviceSerialEncryptedCommand
	{
		private readonly INativeInteropInterface interopInterface;
		private readonly ILicenseChecker licenseChecker;
		private readonly string deviceID;

		public DeviceSerialGetSessionKeyCommand(IDeviceSerialConnection connection, string deviceID, INativeInteropInterface interopInterface, ILicenseChecker licenseChecker) : base(connection, "session", HttpMethod.Get, new GetSessionKeyData() { request = "session_key" })
		{
			this.interopInterface = interopInterface;
			this.licenseChecker = licenseChecker;
			this.deviceID = deviceID;
		}

		protected override string ToJSONString()
		{
			return JsonConvert.SerializeObject(this, new SerialCommandEncryptedBodyConverter());
		}

		protected override DeviceCommandResponse<T> DecodeResponse<T>(string responseString)
		{
			var encryptedResponse = JsonConvert.DeserializeObject<EncryptedDeviceCommandResponse>(responseString);
			// Any IV in the response is ignored here; only data is used.
			string plainText = DecryptRSA(Convert.FromBase64String(encryptedResponse.EncryptedBody.data));
			return new DeviceCommandResponse<T>(encryptedResponse.Result, plainText);
		}

		/// <summary>
		/// Uses the native interop interface to encrypt the string.
		/// </summary>
		protected override byte[] EncryptBody(string plainText)
		{
			// The device license is initialized before the interop call, on every encryption.
			licenseChecker.InitDeviceLicense(deviceID);
			return interopInterface.ProcessECSerialRequest(plainText, deviceID);
		}

		private string DecryptRSA(byte[] responseBytes)
		{
			return interopInterface.ProcessECSerialResponse(responseBytes);
		}
	}
}
