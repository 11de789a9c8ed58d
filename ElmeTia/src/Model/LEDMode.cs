namespace ElmeTia.Model
{
    /// <summary>
    /// LED modes; the names go on the wire as written.
    /// </summary>
    public enum LEDMode
    {
        off,
        on,
        flash
    }

    public enum LEDType
    {
        Status,
        Power,
        Network
    }
}
