namespace ElmeTia.Model.DeviceAPI
{
	public class EncryptedBodyData
	{
		public string iv;
		public string data;
	}

	/// <summary>
	/// Response with an encrypted body field.
	/// Appropriate for subclassing.
	/// </summary>
	public class EncryptedDeviceCommandResponse : DeviceCommandResponse<object>
	{
		/// <summary>
		/// Starts non-null, so a response without encryptedBody yields null data and iv rather than
		/// a null object.
		/// </summary>
		public EncryptedBodyData EncryptedBody = new EncryptedBodyData(); 
	}
}
