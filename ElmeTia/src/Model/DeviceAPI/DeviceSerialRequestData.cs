/*
 * Defines the JSON payloads exchanged with a device over the serial command channel, mostly
 * public-field classes that Newtonsoft.Json serializes by field name. LED settings are the
 * exception: LEDConfigDataConverter writes only the LED groups that are set and passes each
 * LEDState to LEDStateConverter, which writes only the fields its mode needs. The Wrapped* classes
 * nest a payload under one named key. Classes marked ItemNullValueHandling.Ignore leave out null
 * fields, and IPv4Options also hides static addressing when DHCP is on.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElmeTia.Model.DeviceAPI
{
	public class FirmwareUpdateConfigData
	{
		public string fwVersion;
		public string filename;
	}

	public class GenerateBasicAuthPasswordData
	{
		public string basicAuthPass;
	}

	public class GetInfoData
	{
		public string deviceId;
		public string model;
		public string hwVersion;
		public string fwVersion;
		public string uuid;
		public string ip;
		public string flashChip;
		public SecurityLevel securityLevel;
	}

	public class GetKeysData
	{
		public string httpPublicKey;
		public string sshPrivateKey;
	}

	public class SetSFTPSSHKeyData
	{
		public string key;
	}

	/// <summary>
	/// DeviceSerialGetSessionKeyCommand sends this as its body with request set to "session_key".
	/// </summary>
	public class GetSessionKeyData
	{
		public string request;
	}

	public class GetSessionKeyResponse
	{
		public string sessionKey;
	}

	public class GetWifiNetworksData
	{
		public List<WifiNetworkData> wifiNetworks;
	}

	public class WifiNetworkData
	{
		public string ssid;
		public List<string> auth;
	}

	/// <summary>
	/// Replaces the whole serialized body with a fixed line of text.
	/// </summary>
	public class InvalidDataDeviceSerialCommand : DeviceSerialEncryptedCommand
	{
		public InvalidDataDeviceSerialCommand(IDeviceSerialConnection connection, string command) : base(connection, command, System.Net.Http.HttpMethod.Get)
		{
		}

		protected override string ToJSONString()
		{
			// The trailing "\n" matches the line ending the serial converters append, so this goes
			// out as one line that cannot parse as JSON.
			return "This is not a valid JSON string.\n";
		}
	}

	#region LED Types

	/// <summary>
	/// Converts a LEDConfigData object to an appropriately structured and wrapped JSON string.
	/// </summary>
	[JsonConverter(typeof(LEDConfigDataConverter))]
	public class LEDConfigData
	{
		public LEDState Power;
		public LEDState Status;
		public LEDState Network;

		public LEDConfigData() {}

		/// <summary>
		/// Sets exactly one LED group and leaves the other two null, so the converter writes only
		/// that group.
		/// </summary>
		public LEDConfigData(LEDType type, LEDState ledConfig)
		{
			switch (type)
			{
				case LEDType.Status:
					this.Status = ledConfig;
					break;
				case LEDType.Power:
					this.Power = ledConfig;
					break;
				case LEDType.Network:
					this.Network = ledConfig;
					break;
				default:
					throw new System.ArgumentException("Unknown LED type: " + type);
			}
		}
	}

	/// <summary>
	/// Write-only converter; reading throws.
	/// </summary>
	class LEDConfigDataConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType)
		{
			return (objectType == typeof(LEDConfigData));
		}

		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new System.InvalidOperationException("JSON reading not supported.");
		}


		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var obj = value as LEDConfigData;

			if (obj == null) throw new System.ArgumentException("LEDConfigDataConverter can only write a LEDConfigData");
			// An instance from the parameterless constructor has all three groups null and is
			// rejected here rather than written as an empty object.
			if (obj.Network == null && obj.Status == null && obj.Power == null)
			{
				throw new System.ArgumentException("LEDConfigData requires at least one LEDState child to be specified.");
			}

			// Groups are written in the order network, status, power, each only when non-null.
			writer.WriteStartObject();

			if (obj.Network != null)
			{
				writer.WritePropertyName("network");
				// Serializing through the serializer applies the LEDStateConverter attribute on
				// LEDState.
				serializer.Serialize(writer, obj.Network);
			}

			if (obj.Status != null)
			{
				writer.WritePropertyName("status");
				serializer.Serialize(writer, obj.Status);
			}

			if (obj.Power != null)
			{
				writer.WritePropertyName("power");
				serializer.Serialize(writer, obj.Power);
			}

			writer.WriteEndObject();
		}
	}

	/// <summary>
	/// Converts a LEDState object to an appropriately structured JSON object
	/// </summary>
	[JsonConverter(typeof(LEDStateConverter))]
	public class LEDState
	{
		/// <summary>
		/// Written as the enum member name, not its number.
		/// </summary>
		public LEDMode Mode;

		public int OnTime;
		public int OffTime;

		public byte Red;
		public byte Green;
		public byte Blue;
	}

	class LEDStateConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType)
		{
			return (objectType == typeof(LEDState));
		}

		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new System.InvalidOperationException("JSON reading not supported.");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var obj = value as LEDState;
			if (obj == null) throw new System.ArgumentException("LEDStateConverter can only write a LEDState");

			writer.WriteStartObject();

			writer.WritePropertyName("mode");
			// For example, off yields only {"mode":"off"}.
			writer.WriteValue(obj.Mode.ToString());

			// Any non-off mode has an RGB value
			if (obj.Mode != LEDMode.off)
			{
				// unless it's the flash mode, which has on/off times too.
				if (obj.Mode == LEDMode.flash)
				{
					// Zero is accepted; only negative times throw, and the check runs only in
					// flash mode.
					if (obj.OnTime < 0 || obj.OffTime < 0)
					{
						throw new System.ArgumentException("Flash time value must be a positive millisecond integer");
					}

					// Flash with OnTime 500, OffTime 200, Red 255 writes
					// {"mode":"flash","onTime":500,"offTime":200,"red":255,"green":0,"blue":0}.
					writer.WritePropertyName("onTime");
					writer.WriteValue(obj.OnTime);
					writer.WritePropertyName("offTime");
					writer.WriteValue(obj.OffTime);
				}

				writer.WritePropertyName("red");
				writer.WriteValue(obj.Red);
				writer.WritePropertyName("green");
				writer.WriteValue(obj.Green);
				writer.WritePropertyName("blue");
				writer.WriteValue(obj.Blue);
			}

			writer.WriteEndObject();
		}
	}
	#endregion LED Types

	/// <summary>
	/// Only null fields are dropped; value-type fields such as level are always written.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class LoggerConfigData
	{
		public LogLevel level;
		public string password;
	}

	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class RegisterListenerConfigData
	{
		public string ipAddress;
		/// <summary>
		/// port and https are value types, so they are written even when left at 0 and false.
		/// </summary>
		public int port;
		public bool https;
	}

	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class StorageConfigData
	{
		/// <summary>
		/// Always written, 0 when unset; the string fields are dropped when null.
		/// </summary>
		public int size;
		public string vid;
		public string pid;
		public string serialNumber;
		public string manufacturer;
		public string productName;
	}

	public class WrappedStorageConfigData
	{
		public StorageConfigData storage;
	}

	public class SerialConfigData
	{
		public bool enabled;
	}

	public class WrappedSerialConfigData
	{
		/// <summary>
		/// Pre-created so the payload always has a "serial" object, with enabled false until set.
		/// </summary>
		public SerialConfigData serial = new SerialConfigData();
	}

	public class TimeConfigData
	{
		public long unixTimestamp;
	}

	public class WrappedTimeConfigData
	{
		
		/// <summary>
		/// Produces {"time":{"unixTimestamp":time}} with the value passed through unchanged.
		/// </summary>
		public WrappedTimeConfigData(long time)
		{
			this.time = new TimeConfigData
			{
				unixTimestamp = time
			};
		}
		public TimeConfigData time;
	}
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class WifiConfigData
	{
		#region Fields
		public string ssid;
		/// <summary>
		/// hidden and abortOnNotFound are always written, while eap and ipv4 are dropped when null.
		/// </summary>
		public bool hidden;
		public string passphrase;
		public string auth;
		public EAPOptions eap;
		public IPv4Options ipv4;
		public bool abortOnNotFound;
		#endregion
	    
		#region WPA EAP options
		[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
		public class EAPOptions
		{
			/// <summary>
			/// Field names, including their underscores, become the JSON keys exactly as spelled.
			/// </summary>
			public string key_mgmt;
			public string proto;
			public string eap;
			public string pairwise;
			public string groupwise;
			public string anonymous_identity;
			public string identity;
			public string password;
			public string phase_1;
			public string phase_2;
			public string ca_cert;
			public string client_cert;
			public string private_key;
			public string private_key_passwd;
			public string dh_file;
			public string subject_match;
			public string altsubject_match;
			public string domain_suffix_match;
			public string domain_match;
			public string eapol_flags;
			public string macsec_policy;
		}
		#endregion
        
		#region IPv4 options
		public class IPv4Options
		{
            #region Conditional JSON serialization
			/// <summary>
			/// Newtonsoft calls ShouldSerialize plus the member name before writing that member, so
			/// with dhcp true only "dhcp" is written.
			/// </summary>
			public bool ShouldSerializeaddr()
			{
				return !this.dhcp;
			}
			public bool ShouldSerializesubnetMask()
			{
				return !this.dhcp;
			}
			public bool ShouldSerializegateway()
			{
				return !this.dhcp;
			}
            #endregion

			public bool dhcp;
			public string addr;
			public string subnetMask;
			public string gateway;
		}
		#endregion
	}

	public class WrappedWifiConfigData
	{
		/// <summary>
		/// Pre-created so callers can set fields on wifi without constructing it first.
		/// </summary>
		public WifiConfigData wifi = new WifiConfigData();
	}
}
