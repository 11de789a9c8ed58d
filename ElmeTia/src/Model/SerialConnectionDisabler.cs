/*
 * Detaches a device's serial connection for the span of a using block: the constructor saves the
 * connection and sets it to null, and Dispose puts the saved one back.
 */
using System;

namespace ElmeTia.Model
{
	public sealed class SerialConnectionDisabler : IDisposable
	{
		private readonly IDeviceSerialConnection serialConnection;

		private readonly DeviceModel device;

		public SerialConnectionDisabler(DeviceModel device)
		{
			this.device = device;
			serialConnection = device.SerialConnection;
			device.SerialConnection = null;
		}

		public void Dispose()
		{
			device.SerialConnection = serialConnection;
		}
	}
}
