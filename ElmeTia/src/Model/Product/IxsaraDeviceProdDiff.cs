/*
 * Supplies fixed values for the device constants declared by DeviceProdDiff: SSDP device type,
 * basic-auth user name and firmware update file extension.
 */
namespace ElmeTia.Model.Product
{
	public class IxsaraDeviceProdDiff : DeviceProdDiff
	{

        public IxsaraDeviceProdDiff()
        {
            
        }

        public override string SSDPDeviceType => "urn:ixsara-com-au:device:EmbroideryConnect:1";
        public override string DeviceBasicAuthUsername => "ixsara";
        public override string FirmwareUpdateFileExtension => ".wil";

    }
}
