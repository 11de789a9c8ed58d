namespace ElmeTia.Model.Product
{
    /// <summary>
    /// Interface to allow product specific differences for devices to be defined.
    /// </summary>
    public interface IDeviceProdDiff
    {
        /// <summary>
        /// Gets the type identifier of HappyLAN devices associated with the product.
        /// </summary>
        string SSDPDeviceType { get; }

        /// <summary>
        /// Gets the username for devices associated with the product. This is used as
        /// part of basic authentication when connecting to a device's web API.
        /// </summary>
        string DeviceBasicAuthUsername { get; }

        /// <summary>
        /// Gets the firmware file extension for devices associated with the product.
        /// </summary>
        string FirmwareUpdateFileExtension { get; }
    }
}
