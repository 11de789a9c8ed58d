using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ElmeTia.Model {
	/// <summary>
	/// Comparison logic for version strings of the format: Major.Minor.Bug[-RCX]
	/// where Major, Minor, Bug and, X are numbers greater than or equal to 0.
	/// Strings are case-sensitive, where "-RC" must be uppercase and there
	/// may be no other text after "-RC".
	/// 
	/// A version without a release candidate is considered greater than
	/// a release candidate of the same version.
	/// </summary>
	public class DeviceFirmwareVersionComparer : IComparer<string> {
		/// <summary>
		/// Group 1 is "1.2.3", and the optional group 2 is "-RC4". The anchors reject any other
		/// text, including lowercase "-rc".
		/// </summary>
		private static readonly Regex firmwareVersionRegex = new Regex(@"^(\d+\.\d+\.\d+)(-RC\d+)?$");

		public static bool IsValidFirmwareString(string firmwareVersion) {
			if (string.IsNullOrEmpty(firmwareVersion)) {
				return false;
			}

			return firmwareVersionRegex.IsMatch(firmwareVersion);
		}

		public int Compare(string firmwareVersion1, string firmwareVersion2) {
			var firmwareMatch1 = firmwareVersionRegex.Match(firmwareVersion1);
			var firmwareMatch2 = firmwareVersionRegex.Match(firmwareVersion2);

			if (firmwareMatch1.Success &&
				firmwareMatch2.Success &&
				firmwareMatch1.Groups.Count > 2 &&
				firmwareMatch2.Groups.Count > 2) {
				
				// Version parses the three numeric parts. A part too large for an int throws
				// OverflowException.
				var version1 = new Version(firmwareMatch1.Groups[1].Value);
				var version2 = new Version(firmwareMatch2.Groups[1].Value);

				var version1Rc = firmwareMatch1.Groups[2];
				var version2Rc = firmwareMatch2.Groups[2];

				int versionComparison = version1.CompareTo(version2);
				// Example: "1.2.0-RC3" > "1.1.9", and "1.2.0" > "1.2.0-RC3".
				if (versionComparison != 0 || (!version1Rc.Success && !version2Rc.Success)) {
					// We know version comparison isn't zero
					// or that neither have a release candidate version
					// so we don't have to worry about comparing release candidates
					return versionComparison;
				}

				// At this point either both version1 and version2 have rc
				// or only one of them does.
				if (version1Rc.Success && version2Rc.Success) {
					// Substring(3) strips "-RC", giving "-RC12" → 12. RC numbers compare
					// numerically, so RC2 < RC10.
					int rc1Number = int.Parse(version1Rc.Value.Substring(3));
					int rc2Number = int.Parse(version2Rc.Value.Substring(3));

					return rc1Number.CompareTo(rc2Number);
				} else if (!version1Rc.Success) {
					// No rc in version1 -> version1 > version2
					return 1;
				} else {
					// No rc in version2 -> version1 < version2
					return -1;
				}
			}

			// Non-matching strings throw here. A null string throws ArgumentNullException from
			// Regex.Match before reaching this line.
			throw new FormatException("Invalid device firmware version format.");
		}

		public static bool IsEqualTo(string version1, string version2) {
			// Both helpers throw on invalid input, so check strings with IsValidFirmwareString
			// first.
			return new DeviceFirmwareVersionComparer().Compare(version1, version2) == 0;
		}

		public static bool IsLessThan(string version1, string version2) {
			return new DeviceFirmwareVersionComparer().Compare(version1, version2) < 0;
		}
	}
}
