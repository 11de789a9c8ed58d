/*
 * Stores the ID, COM port, firmware version and firmware variant of a device that has not been
 * configured yet, all fixed at construction. DetermineFirmwareVariant maps a flash memory string
 * and a security level to a variant.
 */
using ElmeTia.Logging;

namespace ElmeTia.Model
{
	public class UnconfiguredDeviceData
	{
		public string DeviceID { get; }

		public string COMPort { get; }

		public string FirmwareVersion { get; }

		public FirmwareVariant FirmwareVariant { get; }

		public UnconfiguredDeviceData(string deviceID, string comPort, string firmwareVersion, FirmwareVariant firmwareVariant)
		{
			DeviceID = deviceID;
			COMPort = comPort;
			FirmwareVersion = firmwareVersion;
			FirmwareVariant = firmwareVariant;
		}

		public static FirmwareVariant DetermineFirmwareVariant(string flashMemory, DeviceAPI.SecurityLevel securityLevel)
		{
			// Matching is exact and case-sensitive; any other string, including null, gives
			// Unknown.
			switch (flashMemory)
			{
			case "TC58":
				// Only rootAccess selects the RootAccess variant; every other level selects the
				// plain one.
				if (securityLevel != DeviceAPI.SecurityLevel.rootAccess)
				{
					return FirmwareVariant.TC58;
				}
				return FirmwareVariant.TC58RootAccess;
			case "S34MS":
				if (securityLevel != DeviceAPI.SecurityLevel.rootAccess)
				{
					return FirmwareVariant.S34MS02;
				}
				return FirmwareVariant.S34MS02RootAccess;
			default:
				return FirmwareVariant.Unknown;
			}
		}
	}
}
