namespace ElmeTia.View
{
    /// <summary>
    /// Test window (debug builds), opened by OpenWindowCommand.
    /// </summary>
    public interface ITestView : IView
    {
    }
}
