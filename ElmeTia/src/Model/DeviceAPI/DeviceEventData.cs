using Newtonsoft.Json;

namespace ElmeTia.Model.DeviceAPI
{
	/// <summary>
	/// POJO of device event data.
	/// <para>
	/// Supports both old format ('message' field) and new format ('supplemental' field) for backward compatibility.
	/// </para>
	/// </summary>
	public class DeviceEventData
	{
		/// <summary>
		/// Required event identifier.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public int id;

		/// <summary>
		/// Required device identifier.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string deviceId;

		/// <summary>
		/// Required event time in the form of UTC without milliseconds.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string time;

		/// <summary>
		/// Required event type.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string type;

		/// <summary>
		/// Optional additional event data.
		/// </summary>
		public string supplemental;

		/// <summary>
		/// Optional former location for additional event data.
		/// Not used anymore, but exists for backwards compatability.
		/// </summary>
		[JsonProperty(PropertyName = "message")]
		private string debugMessage
		{
			// Setter only, so the old "message" field is read into supplemental but never written
			// back. If both fields are present, whichever is read last wins.
			set { supplemental = value; }
		}

		/// <summary>
		/// Where this event was received from
		/// </summary>
		public string DeviceIPAddress { get; set; }
	}
}
