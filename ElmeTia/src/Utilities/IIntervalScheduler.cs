namespace ElmeTia.Utilities
{
    /// <summary>
    /// A scheduler that fires at a fixed interval.
    /// </summary>
    public interface IIntervalScheduler : IScheduler
    {
    }
}
