/*
 * Abstract base for per-product device constants: the SSDP device type, the basic-auth user name
 * and the firmware update file extension.
 */
namespace ElmeTia.Model.Product
{
	public abstract class DeviceProdDiff : IDeviceProdDiff
	{

		public static string USBDeviceName = "EmbroideryConnect";
		protected DeviceProdDiff()
		{

		}


		public abstract string SSDPDeviceType { get; }
		public abstract string DeviceBasicAuthUsername { get; }
		public abstract string FirmwareUpdateFileExtension { get; }

	}
}
