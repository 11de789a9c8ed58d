namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Machine maker, read from the int "oem" field of a machine's info.
    /// </summary>
    public enum MachineOEM
    {
        Unknown,
        Brother
    }
}
