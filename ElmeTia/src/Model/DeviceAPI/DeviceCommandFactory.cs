/*
 * Builds a device command for each device API operation and picks the transport it travels over.
 * Public Make methods choose between a DeviceModel's serial and network connection, in an order
 * fixed per method. They pass an endpoint constant and an optional body object to private
 * MakeGet/Put/Post/Delete overloads. Those overloads reject a null connection with a 503
 * HttpException and ask iocFactory for the matching serial-encrypted or HTTPS command type. When
 * neither connection is set, each DeviceModel method throws that same 503, and Release hands a
 * finished command back to iocFactory.Destroy.
 */
using System;
using System.Net;
using ElmeTia.Model.Security;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceCommandFactory : IDeviceCommandFactory
    {
        /// <summary>
        /// Creates every command handed out here, and destroys them when Release is called.
        /// </summary>
        private readonly IDeviceCommandTypedFactory iocFactory;
        /// <summary>
        /// Used only by MakeRegisterListener, which takes ServerPort from it as the port value sent
        /// to the device.
        /// </summary>
        private readonly IApplicationSettingsProvider settingsProvider;
        /// <summary>
        /// Used only by MakeSetSFTPSSHKey, which sends its SSHPublicKey to the device.
        /// </summary>
        private readonly IKeyStorage keyStorage;

        /// <summary>
        /// The HTTP commands send each endpoint name as the relative path api/&lt;endpoint&gt;; for
        /// example, wifiEndpoint becomes api/configuration/wifi.
        /// </summary>
        private const string infoEndpoint           = "info";
        /// <summary>
        /// keysEndpoint is shared: MakeSetSFTPSSHKey PUTs an SSH key to it and
        /// MakeGenerateBasicAuthPassword POSTs an empty body, so the HTTP method, not the path,
        /// selects the action.
        /// </summary>
        private const string keysEndpoint           = "keys";
        private const string ledsEndpoint           = "leds";
        private const string wifiSSIDsEndpoint      = "wifinetworks";
        private const string wifiEndpoint           = "configuration/wifi";
        private const string serialEndpoint         = "configuration/serial";
        private const string storageEndpoint        = "configuration/storage";
        private const string behaviourEndpoint      = "configuration/behaviour";
        private const string timeEndpoint           = "configuration/time";
        /// <summary>
        /// logLevelEndpoint is PUT by MakeUpdateLogger and DELETEd by MakeResetLogger, which is the
        /// only DELETE this factory builds.
        /// </summary>
        private const string logLevelEndpoint       = "configuration/logger";
        private const string registerListenerEndpoint = "registerListener";
        private const string resetEndpoint          = "reset";
        private const string firmwareEndpoint       = "firmwareUpdate";
        private const string remountEndpoint        = "remount";
        private const string unmountEndpoint        = "unmount";

        public DeviceCommandFactory(IDeviceCommandTypedFactory iocFactory, IApplicationSettingsProvider settingsProvider, IKeyStorage keyStorage)
        {
            this.iocFactory = iocFactory;
            this.settingsProvider = settingsProvider;
            this.keyStorage = keyStorage;
        }
        /// <summary>
        /// Returns a command to iocFactory for disposal; every Make method here obtains its command
        /// from iocFactory, so each result can be released this way.
        /// </summary>
        public void Release(IDeviceCommand command)
        {
            iocFactory.Destroy(command);
        }

        /// <summary>
        /// Info over serial uses the plain DeviceSerialGetCommand rather than the encrypted serial
        /// GET the private helpers create, and passes connection straight to iocFactory instead of
        /// going through a helper.
        /// </summary>
        public IDeviceCommand MakeGetInfo(IDeviceSerialConnection connection)
        {
            return iocFactory.Create<DeviceSerialGetCommand>(connection, infoEndpoint, new { });
        }

        /// <summary>
        /// The network overload uses DeviceHTTPGetCommand, which builds a DeviceHttpClient rather
        /// than a DeviceHttpsClient, making it the only command from this factory that goes through
        /// the plain HTTP client.
        /// </summary>
        public IDeviceCommand MakeGetInfo(DeviceNetworkConnection connection)
        {
            return iocFactory.Create<DeviceHTTPGetCommand>(connection, infoEndpoint);
        }

        /// <summary>
        /// Read methods try the serial connection first and fall back to the network one; for
        /// example, a DeviceModel with both connections set gets a DeviceSerialEncryptedGetCommand
        /// for configuration/storage.
        /// </summary>
        public IDeviceCommand MakeGetStorage(DeviceModel target)
        {
            if (target.SerialConnection != null)
            {
                return MakeGetCommand(target.SerialConnection, storageEndpoint);
            }
            if (target.NetworkConnection != null)
            {
                return MakeGetCommand(target.NetworkConnection, storageEndpoint);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Uses the same serial-first selection as MakeGetStorage, here for the behaviour
        /// configuration.
        /// </summary>
        public IDeviceCommand MakeGetBehaviour(DeviceModel target)
        {
            if (target.SerialConnection != null)
            {
                return MakeGetCommand(target.SerialConnection, behaviourEndpoint);
            }
            if (target.NetworkConnection != null)
            {
                return MakeGetCommand(target.NetworkConnection, behaviourEndpoint);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Serial-first read of the wifinetworks endpoint.
        /// </summary>
        public IDeviceCommand MakeGetWifiNetworks(DeviceModel target)
        {
            if (target.SerialConnection != null)
            {
                return MakeGetCommand(target.SerialConnection, wifiSSIDsEndpoint);
            }
            if (target.NetworkConnection != null)
            {
                return MakeGetCommand(target.NetworkConnection, wifiSSIDsEndpoint);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Serial-first read of configuration/wifi; MakeUpdateWifi writes the same endpoint and
        /// picks the connection in the same order.
        /// </summary>
        public IDeviceCommand MakeGetWifi(DeviceModel target)
        {
            if (target.SerialConnection != null)
            {
                return MakeGetCommand(target.SerialConnection, wifiEndpoint);
            }
            if (target.NetworkConnection != null)
            {
                return MakeGetCommand(target.NetworkConnection, wifiEndpoint);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Accepts only a serial connection and checks it for null the same way the private helpers
        /// do; the command itself comes from the dedicated CreateGetSessionKeyCommand, with
        /// deviceID passed through.
        /// </summary>
        public IDeviceCommand MakeGetSessionKey(IDeviceSerialConnection connection, string deviceID)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.CreateGetSessionKeyCommand(connection, deviceID);
        }

        /// <summary>
        /// Most update methods from here on prefer the network connection and fall back to serial,
        /// the reverse of the reads; here content is sent unwrapped as the body.
        /// </summary>
        public IDeviceCommand MakeUpdateLeds(DeviceModel target, LEDConfigData content)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, ledsEndpoint, content);
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, ledsEndpoint, content);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Network-first. The flag is not sent bare: it is nested as serial.enabled inside a
        /// WrappedSerialConfigData, which is built separately on each branch.
        /// </summary>
        public IDeviceCommand MakeUpdateSerial(DeviceModel target, bool isEnabled)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, serialEndpoint, new WrappedSerialConfigData() { serial = new SerialConfigData() { enabled = isEnabled }});
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, serialEndpoint, new WrappedSerialConfigData() { serial = new SerialConfigData() { enabled = isEnabled } });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Network-first; content is wrapped under a storage member before it is sent.
        /// </summary>
        public IDeviceCommand MakeUpdateStorage(DeviceModel target, StorageConfigData content)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, storageEndpoint, new WrappedStorageConfigData() { storage = content });
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, storageEndpoint, new WrappedStorageConfigData() { storage = content });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Network-first; content is wrapped under a behaviour member before it is sent.
        /// </summary>
        public IDeviceCommand MakeUpdateBehaviour(DeviceModel target, BehaviourConfigData content)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, behaviourEndpoint, new WrappedBehaviourConfigData() { behaviour = content });
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, behaviourEndpoint, new WrappedBehaviourConfigData() { behaviour = content });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Serial-first, unlike the update methods around it; content arrives already wrapped, so
        /// it is sent as given.
        /// </summary>
        public IDeviceCommand MakeUpdateWifi(DeviceModel target, WrappedWifiConfigData content)
        {
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, wifiEndpoint, content);
            }
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, wifiEndpoint, content);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Serial-first; sends the host's current time as Unix seconds. The value is read when the
        /// command is built, so a command that runs later, or is retried, still carries that
        /// earlier second.
        /// </summary>
        public IDeviceCommand MakeUpdateTime(DeviceModel target)
        {
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, timeEndpoint, new WrappedTimeConfigData(DateTimeOffset.Now.ToUnixTimeSeconds()));
            }
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, timeEndpoint, new WrappedTimeConfigData(DateTimeOffset.Now.ToUnixTimeSeconds()));
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        public IDeviceCommand MakeRegisterListener(DeviceModel target, string ipAddress)
        {
            RegisterListenerConfigData registerListenerConfigData = new RegisterListenerConfigData()
            {
                ipAddress = string.IsNullOrEmpty(ipAddress) ? "0.0.0.0" : ipAddress,
                port      = settingsProvider.ServerPort,
                https     = false
            };

            // Serial-first, unlike most of the writes in this class.
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, registerListenerEndpoint, registerListenerConfigData);
            }
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, registerListenerEndpoint, registerListenerConfigData);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Network-first; the logger configuration is sent as given.
        /// </summary>
        public IDeviceCommand MakeUpdateLogger(DeviceModel target, LoggerConfigData loggerConfigData)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, logLevelEndpoint, loggerConfigData);
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, logLevelEndpoint, loggerConfigData);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Network-first DELETE on the logger endpoint, sent without a body.
        /// </summary>
        public IDeviceCommand MakeResetLogger(DeviceModel target)
        {
            if (target.NetworkConnection != null)
            {
                return MakeDeleteCommand(target.NetworkConnection, logLevelEndpoint);
            }
            if (target.SerialConnection != null)
            {
                return MakeDeleteCommand(target.SerialConnection, logLevelEndpoint);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Reset, remount and unmount are all network-first PUTs whose body is an empty anonymous
        /// object, so the HTTPS path sends {} as JSON.
        /// </summary>
        public IDeviceCommand MakeReset(DeviceModel target)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, resetEndpoint, new { });
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, resetEndpoint, new { });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        public IDeviceCommand MakeRemount(DeviceModel target)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, remountEndpoint, new { });
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, remountEndpoint, new { });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        public IDeviceCommand MakeUnmount(DeviceModel target)
        {
            if (target.NetworkConnection != null)
            {
                return MakePutCommand(target.NetworkConnection, unmountEndpoint, new { });
            }
            if (target.SerialConnection != null)
            {
                return MakePutCommand(target.SerialConnection, unmountEndpoint, new { });
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }

        /// <summary>
        /// Serial only. A null connection is still rejected by MakePutCommand with 503, and the key
        /// is read from keyStorage when the command is built.
        /// </summary>
        public IDeviceCommand MakeSetSFTPSSHKey(IDeviceSerialConnection connection)
        {
            return MakePutCommand(connection, keysEndpoint, new SetSFTPSSHKeyData() { key = keyStorage.SSHPublicKey });
        }

        /// <summary>
        /// Network-first, and the only POST that takes a DeviceModel; content is sent as given.
        /// </summary>
        public IDeviceCommand MakeFirmwareUpdate(DeviceModel target, FirmwareUpdateConfigData content)
        {
            if (target.NetworkConnection != null)
            {
                return MakePostCommand(target.NetworkConnection, firmwareEndpoint, content);
            }
            if (target.SerialConnection != null)
            {
                return MakePostCommand(target.SerialConnection, firmwareEndpoint, content);
            }
            throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
        }
        /// <summary>
        /// Serial only: POSTs an empty body to the keys endpoint, the same path MakeSetSFTPSSHKey
        /// PUTs to.
        /// </summary>
        public IDeviceCommand MakeGenerateBasicAuthPassword(IDeviceSerialConnection connection)
        {
            return MakePostCommand(connection, keysEndpoint, new { });
        }
        /// <summary>
        /// Each private helper checks connection for null, then picks the command type by
        /// transport: serial overloads get the encrypted serial types and network overloads get the
        /// HTTPS types. The DeviceModel methods already check for null before calling, so this
        /// check matters for callers that pass a connection directly, such as MakeSetSFTPSSHKey.
        /// </summary>
        private IDeviceCommand MakeGetCommand(IDeviceSerialConnection connection, string endpoint)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceSerialEncryptedGetCommand>(connection, endpoint, new { });
        }

        private IDeviceCommand MakeGetCommand(DeviceNetworkConnection connection, string endpoint)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            // Network GET and DELETE are created without a body; the DeviceHTTPSCommand
            // constructor they chain to fills Body with an empty object.
            return iocFactory.Create<DeviceHTTPSGetCommand>(connection, endpoint);
        }

        private IDeviceCommand MakePutCommand(IDeviceSerialConnection connection, string endpoint, object body)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceSerialEncryptedPutCommand>(connection, endpoint, body);
        }

        private IDeviceCommand MakePutCommand(DeviceNetworkConnection connection, string endpoint, object body)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceHTTPSPutCommand>(connection, endpoint, body);
        }

        private IDeviceCommand MakePostCommand(IDeviceSerialConnection connection, string endpoint, object body)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceSerialEncryptedPostCommand>(connection, endpoint, body);
        }
        private IDeviceCommand MakePostCommand(DeviceNetworkConnection connection, string endpoint, object body)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceHTTPSPostCommand>(connection, endpoint, body);
        }

        private IDeviceCommand MakeDeleteCommand(IDeviceSerialConnection connection, string endpoint)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceSerialEncryptedDeleteCommand>(connection, endpoint);
        }
        
        private IDeviceCommand MakeDeleteCommand(DeviceNetworkConnection connection, string endpoint)
        {
            if (connection == null)
            {
                throw new HttpException(HttpStatusCode.ServiceUnavailable, "Connection to device unavailable");
            }
            return iocFactory.Create<DeviceHTTPSDeleteCommand>(connection, endpoint);
        }
    }
}
