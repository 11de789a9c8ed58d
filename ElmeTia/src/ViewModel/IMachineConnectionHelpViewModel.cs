namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Machine connection help window. Public although its implementation is internal.
    /// </summary>
    public interface IMachineConnectionHelpViewModel : IViewModel
    {
        bool HappyLANSupported { get; }
    }
}
