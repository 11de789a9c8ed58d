/*
 * Contract that receives device event bodies with their source address, split into business and
 * debug events. It exposes one event per kind of device notification, all with the
 * DeviceListenerEventHandler signature, and is disposable.
 */
using System;
using System.Net.Http;
using System.Windows.Threading;
using ElmeTia;
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
    public interface IDeviceListenerEventManager : IDisposable
    {
        /// <summary>
        /// Takes the raw event body as text and the sender's address as a string, not as a parsed
        /// IPAddress.
        /// </summary>
        void HandleBusinessEvent(string eventBody, string sourceIP);

        void HandleDebugEvent(string eventBody, string sourceIP);

        event DeviceListenerEventHandler Heartbeat;

        event DeviceListenerEventHandler PowerOn;

        event DeviceListenerEventHandler PowerOff;

        event DeviceListenerEventHandler FactoryResetInit;

        event DeviceListenerEventHandler FirmwareUpdateInit;

        event DeviceListenerEventHandler BarcodeRead;

        event DeviceListenerEventHandler MotionStart;

        event DeviceListenerEventHandler MotionStop;

        event DeviceListenerEventHandler MotionError;

        event DeviceListenerEventHandler WifiConnected;

        event DeviceListenerEventHandler WifiDisconnected;

        event DeviceListenerEventHandler WifiRollback;

        event DeviceListenerEventHandler BarcodeScannerConnected;

        event DeviceListenerEventHandler BarcodeScannerDisconnected;

        event DeviceListenerEventHandler LogListenerConnected;

        event DeviceListenerEventHandler LogListenerDisconnected;
    }
}
