namespace ElmeTia.Model
{
    /// <summary>
    /// Wi-Fi security type, stored as an int. None is the open network.
    /// </summary>
    public enum WifiAuth
    {
        None,
        WEP,
        WPA,
        WPA2,
        WPAEnterprise
    }
}
